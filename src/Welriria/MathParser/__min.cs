/*
 * Returns the smallest argument as a double.
 */
using System;

namespace Welriria.MathParser
{
	internal class __min : IFunction
	{					
		public System.IConvertible Run(IParameter[] p)
		{
			if(p.Length < 1)
			{
				// Unlike an empty maximum, an empty minimum is rejected.
				throw new ArgumentException("MIN function requires at least 1 parameters.");
			}
			
			// Any argument replaces this start value when lower, e.g. 3 then 1 gives 1.
			double res = Double.MaxValue;
			double tmp;

			for(int n=0; n<p.Length; n++)
			{
				tmp = p[n].GetValueAsDouble();
				if(tmp < res) res = tmp;
			}
			return res;
		}

		public int GetNumberOfParams()
		{
			return -1;
		}
	}
}
