using System;

namespace Welriria.MathParser
{
	internal class __if : IFunction
	{
		public System.IConvertible Run(IParameter[] p)
		{
			double firstParam = 0.0;
			// Any nonzero condition is true. Only the chosen branch is evaluated.
			return (p[0].GetValueAsDouble() != firstParam) ? p[1].GetValue() : p[2].GetValue();
		}

		public int GetNumberOfParams()
		{
			return 3;
		}
	}
}
