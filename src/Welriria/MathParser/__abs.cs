/*
 * Returns the absolute value of the single argument, read as a double.
 */
using System;

namespace Welriria.MathParser
{
	internal class __abs : OneParameterFunc
	{
        public override System.IConvertible Run(IParameter[] p)
		{
			return Math.Abs(p[0].GetValueAsDouble());
		}
	}
}
