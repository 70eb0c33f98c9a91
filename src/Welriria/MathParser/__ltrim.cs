/*
 * Strips leading white space; an empty char array makes TrimStart remove white-space characters.
 */
using System;

namespace Welriria.MathParser
{
	internal class __ltrim : OneParameterFunc
	{
        public override System.IConvertible Run(IParameter[] p)
		{
			return MathParser.ToString(p[0].GetValue()).TrimStart(new char[0]);
		}
	}
}
