/*
 * Nonzero first argument selects the second, zero the third; only the chosen branch is evaluated.
 */
using System;

namespace Welriria.MathParser
{
	internal class __if : IFunction
	{
		public System.IConvertible Run(IParameter[] p)
		{
			return (p[0].GetValueAsDouble() != 0.0) ? p[1].GetValue() : p[2].GetValue();
		}

		public int GetNumberOfParams()
		{
			return 3;
		}
	}
}
