/*
 * Strips trailing white space; an empty char array makes TrimEnd remove white-space characters.
 */
using System;

namespace Welriria.MathParser
{
	internal class __rtrim : OneParameterFunc
	{
        public override System.IConvertible Run(IParameter[] p)
		{			
			return MathParser.ToString(p[0].GetValue()).TrimEnd(new char[0]);			
		}
	}
}
