/*
 * Multiplies all arguments as doubles; starting from 1, no arguments give 1.
 */
using System;

namespace Welriria.MathParser
{
	internal class __product : IFunction
	{					
		public System.IConvertible Run(IParameter[] p)
		{			
			double product = 1;	
					
			for(int n=0; n<p.Length; n++)
			{
				product = product * p[n].GetValueAsDouble();						
			}
			
			return product;
		}

		public int GetNumberOfParams()
		{
			return -1;
		}
	}
}
