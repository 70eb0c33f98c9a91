using System;

namespace Welriria.MathParser
{
	/// <summary>
	/// Reads the bound Variable at evaluation time, so later changes to it show up in the result.
	/// </summary>
	internal class VarNode : Node
	{
		Variable pVar;
		

		public VarNode(Variable variable)
		{
			pVar = variable;
		}
		
		public override System.IConvertible GetValue()
		{
			return pVar.GetRuntimeValue();
		}

		public override double GetValueAsDouble()
		{
			System.IConvertible valueObj = pVar.GetRuntimeValue();
			return MathParser.ToDouble(valueObj);
		}

		public override string GetValueAsString()
		{
			System.IConvertible valueObj = pVar.GetRuntimeValue();
			return MathParser.ToString(valueObj);
		}

		/// <summary>
		/// Matches only the same Variable, not a name string.
		/// </summary>
		public override bool IsUsed(object Addr)
		{
			return Addr.Equals(pVar);
		}

		public override void Optimize()
		{
			// variable cannot be optimized.
		}
	}
}
