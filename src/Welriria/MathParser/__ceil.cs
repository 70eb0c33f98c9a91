/*
 * Rounds the single argument up to a whole number, returned as a double.
 */
using System;

namespace Welriria.MathParser
{
	internal class __ceil : OneParameterFunc
	{
        public override System.IConvertible Run(IParameter[] p)
		{
            return Math.Ceiling(p[0].GetValueAsDouble());
		}
	}
}
