/*
 * Joins the string forms of all arguments in order; the loop covers every passed argument, not
 * just two.
 */
using System;
using System.Text;

namespace Welriria.MathParser
{
	internal class __concat : TwoParameterFunc
	{
        public override System.IConvertible Run(IParameter[] p)
		{
			StringBuilder str = new StringBuilder();

			for(int n = 0; n < p.Length; n++)
			{
				str.Append(p[n].GetValueAsString());
			}
            return str.ToString();
		}
	}
}
