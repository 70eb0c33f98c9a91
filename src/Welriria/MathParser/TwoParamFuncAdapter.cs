/*
 * Wraps a TwoParamFunc delegate as a two-parameter IFunction, passing the first two parameters and
 * casting the delegate's result.
 */
using System;

namespace Welriria.MathParser
{
	internal class TwoParamFuncAdapter : IFunction
	{
		private TwoParamFunc m_EventHandler;
		public TwoParamFuncAdapter(TwoParamFunc eventHandler)
		{
			m_EventHandler = eventHandler;
		}
		public int GetNumberOfParams()
		{
			return 2;
		}
		public System.IConvertible Run(IParameter[] p)
		{
			return (System.IConvertible)m_EventHandler(p[0], p[1]);
		}
	}
}
