/*
 * Base for functions taking two parameters; subclasses supply only Run.
 */
using System;

namespace Welriria.MathParser
{
	public abstract class TwoParameterFunc : IFunction
	{
		public int GetNumberOfParams()
		{
			return 2;
		}

		public abstract System.IConvertible Run(IParameter[] p);
	}
}
