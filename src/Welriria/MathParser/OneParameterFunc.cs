/*
 * Base for functions taking one parameter; subclasses supply only Run.
 */
using System;

namespace Welriria.MathParser
{
	public abstract class OneParameterFunc : IFunction
	{
        public abstract System.IConvertible Run(IParameter[] p);

		public int GetNumberOfParams()
		{
			return 1;
		}
	}
}
