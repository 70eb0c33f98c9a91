using System;

namespace Welriria.MathParser
{
	/// <summary>
	/// Returns the length of the argument's string form, converted to double.
	/// </summary>
	internal class __strlen : OneParameterFunc
	{
        public override System.IConvertible Run(IParameter[] p)
		{
			string str = p[0].GetValueAsString();
			return Convert.ToDouble(str.Length);
		}
	}
}
