/*
 * Node bound to a Variable object; each evaluation reads the variable's runtime value, so results
 * follow later changes to it.
 */
using System;

namespace Welriria.MathParser
{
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
			return MathParser.ToDouble(pVar.GetRuntimeValue());
		}

		public override string GetValueAsString()
		{
			return MathParser.ToString(pVar.GetRuntimeValue());
		}

		public override bool IsUsed(object Addr)
		{
			// Use is tested by Equals against the bound Variable itself, not by name.
			return Addr.Equals(pVar);
		}

		public override void Optimize()
		{
			// variable cannot be optimized.
		}
	}
}
