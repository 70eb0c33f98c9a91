/*
 * Base for functions taking no parameters; subclasses supply only Run.
 */
using System;

namespace Welriria.MathParser
{
	public abstract class ZeroParameterFunc : IFunction
	{
        public abstract System.IConvertible Run(IParameter[] p);

		public int GetNumberOfParams()
		{
			return 0;
		}
	}
}
