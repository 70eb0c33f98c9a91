/*
 * Returns, as a one-character string, the character of the first argument's string form at the
 * zero-based index given by the second.
 */
using System;

namespace Welriria.MathParser
{
	internal class __chr : TwoParameterFunc
	{
        public override System.IConvertible Run(IParameter[] p)
		{
			System.IConvertible obj = p[0].GetValue();
			System.IConvertible obj2 = p[1].GetValue();
			// An index outside the string throws IndexOutOfRangeException.
			int n = Convert.ToInt32(obj2);
			if (obj is string)
			{
				return ((string)obj)[n].ToString();
			}
			else
				return Convert.ToString(obj)[n].ToString();
		}
	}
}
