/*
 * Leaf node holding a fixed IConvertible value; evaluation returns it unchanged or converts it
 * with MathParser's helpers.
 */
using System;

namespace Welriria.MathParser
{
	internal class BasicNode : Node
	{
		public System.IConvertible Value;

		public BasicNode(System.IConvertible Val)
		{
			Value = Val;
		}

		public override System.IConvertible GetValue()
		{
			return Value;
		}

		public override double GetValueAsDouble()
		{
			return MathParser.ToDouble(Value);
		}

		public override string GetValueAsString()
		{
			return MathParser.ToString(Value);
		}

		/// <summary>
		/// A constant refers to no variable or function, so it never reports use.
		/// </summary>
		public override bool IsUsed(object Addr)
		{
			return false;
		}

		public virtual bool IsUsed(string Name)
		{
			return false;
		}

		public override void Optimize()
		{

		}
	}
}
