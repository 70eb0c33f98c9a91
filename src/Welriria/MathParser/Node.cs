/*
 * Base for expression-tree nodes, which evaluate, convert their value, report use of an object,
 * and optimize themselves.
 */
using System;

namespace Welriria.MathParser
{
	public abstract class Node : IParameter
	{		
		public abstract System.IConvertible GetValue();
		public abstract double GetValueAsDouble();
		public abstract string GetValueAsString();

		public abstract bool IsUsed(object Addr);
		public abstract void Optimize();
	}
}
