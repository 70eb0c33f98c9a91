/*
 * Adds all arguments as doubles; with no arguments the result is 0.
 */
using System;

namespace Welriria.MathParser
{
	internal class __sum : IFunction
	{					
		public System.IConvertible Run(IParameter[] p)
		{			
			double sum = 0;

			for(int n=0; n<p.Length; n++)
			{
				sum += p[n].GetValueAsDouble();						
			}
			
			return sum;
		}

		public int GetNumberOfParams()
		{
			return -1;
		}
	}
}
