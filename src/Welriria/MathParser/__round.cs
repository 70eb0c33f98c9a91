/*
 * Rounds the first argument to the number of decimal places given by the second, e.g. 2.345 with 2
 * gives 2.35 or 2.34 depending on binary representation.
 */
using System;

namespace Welriria.MathParser
{
	internal class __round : TwoParameterFunc
	{
        public override System.IConvertible Run(IParameter[] p)
		{
            return Math.Round(p[0].GetValueAsDouble(), Convert.ToInt32(p[1].GetValueAsDouble()));
		}
	}
}
