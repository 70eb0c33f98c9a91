using System;

namespace Welriria.MathParser
{
	internal class __float : OneParameterFunc
	{
        public override System.IConvertible Run(IParameter[] p)
		{
			// Converts any value to a double through the parser.
			return MathParser.ToDouble(p[0].GetValue());
		}
	}
}
