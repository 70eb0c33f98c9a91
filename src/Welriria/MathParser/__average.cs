/*
 * Averages all arguments passed as doubles; GetNumberOfParams returns -1 like the other functions
 * that loop over every argument.
 */
using System;

namespace Welriria.MathParser
{
	internal class __average : IFunction
	{					
		public System.IConvertible Run(IParameter[] p)
		{			
			double sum = 0;						

			for(int n=0; n<p.Length; n++)
			{
				sum += p[n].GetValueAsDouble();				
			}
			
			// With no arguments this is 0 divided by 0, which gives NaN.
			return sum/p.Length;
		}

		public int GetNumberOfParams()
		{
			return -1;
		}
	}
}
