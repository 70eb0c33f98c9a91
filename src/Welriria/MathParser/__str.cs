/*
 * Returns the string form of the single argument through MathParser.ToString.
 */
using System;

namespace Welriria.MathParser
{
	internal class __str : OneParameterFunc
	{
        public override System.IConvertible Run(IParameter[] p)
		{
			return MathParser.ToString(p[0].GetValue());
		}
	}
}
