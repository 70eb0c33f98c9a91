/*
 * Returns -1, 1 or 0 for negative, positive or zero input.
 */
using System;

namespace Welriria.MathParser
{
	internal class __sign : OneParameterFunc
	{
        public override System.IConvertible Run(IParameter[] p)
		{
			double val = p[0].GetValueAsDouble();
			
			if (val < 0)
                return -1;
			
			if (val > 0)
                return 1.0;
			
			// NaN fails both tests and lands here.
			return 0.0;
		}
	}
}
