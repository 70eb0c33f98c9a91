/*
 * Rounds the single argument down to a whole number, returned as a double.
 */
using System;

namespace Welriria.MathParser
{
	internal class __floor : OneParameterFunc
	{
        public override System.IConvertible Run(IParameter[] p)
		{
            return Math.Floor(p[0].GetValueAsDouble());
		}
	}
}
