/*
 * Node for a variable known only by name; every evaluation asks the owning parser's
 * VariableResolver for that name, so the value is looked up anew each time.
 */
using System;

namespace Welriria.MathParser
{
	internal class UnknownVarNode : Node
	{
		internal string m_VarName;
		private MathParser m_MathParser;

		public UnknownVarNode(MathParser parser, string varName)
		{
			m_MathParser = parser;
			m_VarName = varName;
		}
		
		public override System.IConvertible GetValue()
		{
			return m_MathParser.VariableResolver(m_MathParser, m_VarName);
		}

		public override double GetValueAsDouble()
		{
			return MathParser.ToDouble(GetValue());
		}

		public override string GetValueAsString()
		{
			return MathParser.ToString(GetValue());
		}

		public override bool IsUsed(object Addr)
		{
			// Only a string equal to the stored name counts as use; other objects never match.
			if (Addr is string)
			{
				if (m_VarName.Equals(Addr))
				{
					return true;
				}
			}
			return false;

		}

		public override void Optimize()
		{
			// variable cannot be optimized.
		}
	}
}
