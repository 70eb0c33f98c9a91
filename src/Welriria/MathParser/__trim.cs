/*
 * Strips leading and trailing white space from the argument's string form.
 */
using System;

namespace Welriria.MathParser
{
	
	internal class __trim : OneParameterFunc
	{
        public override System.IConvertible Run(IParameter[] p)
		{
			return MathParser.ToString(p[0].GetValue()).Trim();			
		}
	}
}
