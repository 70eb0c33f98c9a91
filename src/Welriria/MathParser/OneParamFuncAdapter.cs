/*
 * Wraps a OneParamFunc delegate as a one-parameter IFunction, passing only the first parameter and
 * casting the delegate's result.
 */
using System;

namespace Welriria.MathParser
{
	internal class OneParamFuncAdapter : IFunction
	{
		private OneParamFunc m_EventHandler;
		public OneParamFuncAdapter(OneParamFunc eventHandler)
		{
			m_EventHandler  = eventHandler;
		}

		public int GetNumberOfParams()
		{
			return 1;
		}

		public System.IConvertible Run(IParameter[] p)
		{
			return (System.IConvertible)m_EventHandler(p[0]);
		}
	}
}
