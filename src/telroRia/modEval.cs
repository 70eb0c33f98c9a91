/*
 * Small arithmetic helpers that work on strings. Eval applies one binary operator to two number
 * strings, GetNumFrom reads a numeric literal out of an expression from a 1-based position, and
 * fact computes a factorial as a double.
 */
using System;
using MigrationSupport;

namespace telroRia
{
    public static class modEval
    {
         /// <summary>
         /// prevExpr is the left operand, e.g. Eval("2", "-", "5") computes 5 - 2. A sign other
         /// than the five listed returns an empty string.
         /// </summary>
         private static string Eval(string Temp, string sign, string prevExpr)
         {
			string Eval = "";
			switch (sign)
			{
				case "+":
					Eval = SystemExtensions.Str(SystemExtensions.ToVal(prevExpr) + SystemExtensions.ToVal(Temp));
					break;
				case "-":
					Eval = SystemExtensions.Str(SystemExtensions.ToVal(prevExpr) - SystemExtensions.ToVal(Temp));
					break;
				case "*":
					Eval = SystemExtensions.Str(SystemExtensions.ToVal(prevExpr) * SystemExtensions.ToVal(Temp));
					break;
				case "/":
					Eval = SystemExtensions.Str(SystemExtensions.ToVal(prevExpr) / SystemExtensions.ToVal(Temp));
					break;
				case "^":
					Eval = SystemExtensions.Str(Math.Pow(SystemExtensions.ToVal(prevExpr), SystemExtensions.ToVal(Temp)));
					break;
			}
			return Eval;
         }
         /// <summary>
         /// Collects digits, spaces, dots and a leading sign from pos until any other character
         /// appears. An e or E at that point adds "E" plus the exponent read by a recursive call,
         /// e.g. "12.5e-3+4" read from 1 gives "12.5E-3". A pos past the end gives "".
         /// </summary>
         private static string GetNumFrom(int pos, string expr)
         {
			string GetNumFrom = "";
			int k = 0;
			string tmp = "";
			string c = String.Empty;

			if (pos <= SystemExtensions.Len(expr))
			{
				for (k = pos; k <= SystemExtensions.Len(expr); k++)
				{
					c = SystemExtensions.Mid(expr, k, 1);
					bool isNumChar = true;
					if (c[0] < 48 || c[0] > 57)
					{
						if (!(SystemExtensions.LCase(c) == SystemExtensions.LCase(" ")) && !(SystemExtensions.LCase(c) == SystemExtensions.LCase(".")))
						{
							isNumChar = (SystemExtensions.LCase(c) == SystemExtensions.LCase("-") || SystemExtensions.LCase(c) == SystemExtensions.LCase("+")) && SystemExtensions.TrimB(tmp) == "";
						}
					}
					if (isNumChar)
					{
					tmp = tmp + c;
					}
					else
					{
					if (SystemExtensions.LCase(SystemExtensions.LCase(c)) == SystemExtensions.LCase("e"))
					{
					tmp = tmp + "E" + modEval.GetNumFrom(k + 1, expr);
					k = SystemExtensions.Len(expr);
					}
					k = SystemExtensions.Len(expr);
					}
				}
				GetNumFrom = tmp;
			}
			return GetNumFrom;
         }
         private static double fact(int NUM)
         {
			double fact = 0;
			double x = 0;
			int i = 0;
			x = 1;
			// A NUM of 0 or less skips the loop and gives 1; fact(5) gives 120.
			for (i = 1; i <= NUM; i++)
			{
				x = x * i;
			}
			fact = x;
			return fact;
         }
    }
}
