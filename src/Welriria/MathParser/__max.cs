/*
 * Returns the largest argument as a double.
 */
using System;

namespace Welriria.MathParser
{
	internal class __max : IFunction
	{					
		public System.IConvertible Run(IParameter[] p)
		{
			// Starts from the most negative double, so with no arguments Double.MinValue itself is
			// returned.
			double res = Double.MinValue;
			double tmp;

			for(int n=0; n<p.Length; n++)
			{
				tmp = p[n].GetValueAsDouble();
				if(tmp > res) res = tmp;
			}
			return res;
		}

		public int GetNumberOfParams()
		{
			return -1;
		}
	}
}
