/*
 * Takes a substring from the first argument's string form at an offset for a length, both cast
 * toward zero from doubles.
 */
using System;

namespace Welriria.MathParser
{
	internal class __substr : IFunction
	{
        public System.IConvertible Run(IParameter[] p)
		{
			string str = p[0].GetValueAsString();
			int offset = (int)p[1].GetValueAsDouble();
			int len = (int)p[2].GetValueAsDouble();
			// Clamps length to what remains after offset, e.g. "hello", 3, 10 gives 2 and "lo".
			len = Math.Min(len, str.Length-offset);

            return str.Substring(offset, len);
		}

		public int GetNumberOfParams()
		{
			return 3;
		}
	}
}
