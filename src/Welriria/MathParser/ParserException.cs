using System;

namespace Welriria.MathParser
{
	/// <summary>
	/// When there are parsing errors this exception will be thrown.
	/// </summary>
	public class ParserException : Exception
	{
		private string m_err;
		private string m_exp;

		/// <summary>
		/// msg is the exception text; errPart and expression are kept for error display.
		/// </summary>
		public ParserException(string msg, string errPart, string expression) : base(msg)
		{
			m_err = errPart;
			m_exp = expression;
		}

		public string GetInvalidPortionOfExpression()
		{
			return m_err;
		}

		public string GetSubExpression()
		{
			return m_exp;
		}


	}
}
