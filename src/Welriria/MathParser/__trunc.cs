using System;

namespace Welriria.MathParser
{
	/// <summary>
	/// Drops the fractional part: floor for non-negative, ceiling for negative, e.g. -2.7 gives -2.
	/// </summary>
	internal class __trunc : OneParameterFunc
	{
        public override System.IConvertible Run(IParameter[] p)
		{
			double val = p[0].GetValueAsDouble();
			if(val >= 0)
			{
                return Math.Floor(val);
			}
			else
			{
                return Math.Ceiling(val);
			}
		}
	}
}
