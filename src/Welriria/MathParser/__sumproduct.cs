using System;

namespace Welriria.MathParser
{
	internal class __sumproduct : IFunction
	{					
		public System.IConvertible Run(IParameter[] p)
		{			
			double sum = 0;						

			// assume correct number of parameters: pairs of values.
			
			for(int n=0; n<p.Length; n+=2)
			{
				sum += p[n].GetValueAsDouble()*p[n+1].GetValueAsDouble();		
			}
			
			return sum;
		}

		public int GetNumberOfParams()
		{
			return -1;
		}
	}
}
