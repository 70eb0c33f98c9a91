/*
 * Node that calls a function on its child nodes; every evaluation passes the children to fPtr.Run
 * again, so nothing is cached.
 */
using System;

namespace Welriria.MathParser
{
	internal class NParamNode : Node
	{
		public Node[] nodes;
		public IFunction fPtr;

		public NParamNode(Node[] n, IFunction FuncAddr)
		{
			nodes = n;
			fPtr = FuncAddr;
		}

		public override System.IConvertible GetValue()
		{
			return fPtr.Run(nodes);
		}
		
		public override double GetValueAsDouble()
		{
			return MathParser.ToDouble(fPtr.Run(nodes));
		}

		public override string GetValueAsString()
		{
			return MathParser.ToString(fPtr.Run(nodes));
		}

		/// <summary>
		/// Children are checked first, then whether Addr is this node's own function.
		/// </summary>
		public override bool IsUsed(object Addr)
		{
			for (int n = 0; n < nodes.Length; n++)
			{
				if (nodes[n].IsUsed(Addr))
				{					
					return true;
				}
			}

			return Addr.Equals(fPtr);
		}

		public override void Optimize()
		{
			for (int n = 0; n < nodes.Length; n++)
			{
				// Each child is replaced in place by its optimized form.
				nodes[n] = MathParser.OptimizeNode(nodes[n]);
			}
		}
	}
}
