/*
 * Provides Basic-style string, conversion and collection helpers as extension methods, several of
 * them thin calls into Microsoft.VisualBasic's Strings, Conversion and LikeOperator. ToDbl and
 * ToInt share one pattern: a value already of the target type passes through, a string is parsed
 * with 0 when parsing fails, and any other type goes through Convert. None of them keeps state, so
 * they may be called in any order.
 */
using System;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic;

namespace MigrationSupport
{
    static public class SystemExtensions
    {
        /// <summary>
        /// The key is turned to text with ToString, so a null Key throws, and Contains looks among
        /// the collection's keys, not its items.
        /// </summary>
        public static bool Exists_bln(this Collection nC, object Key)
        {
            return nC.Contains(Key.ToString());
        }
        public static bool Exists_bln(this Collection nC, string Key)
        {
            return nC.Contains(Key);
        }
        /// <summary>
        /// The key lookup sets the result first, and the item scan below can only turn it to true,
        /// never back to false.
        /// </summary>
        public static bool Exists_bln(this Collection nC, object Key, bool WarnIfExists = false, string WarningStr = "", string ValueCheck = "", int ValueCheckIdx = 0)
        {
            bool FuncVal = false;

            object obj = null;

            string Key_str = "";

            Key_str = ToStr(Key);

            FuncVal = nC.Contains(Key_str);

            // ValueCheck defaults to "", which is not null, so the scan runs unless null is
            // passed, and with "" an item whose text is empty also gives true.
            if (ValueCheck != null && nC != null)
            {
                if (Utils.IsObject(ValueCheck))
                {

                    ValueCheckIdx = 1;
                    foreach (object nObj in nC)
                    {
                        obj = nObj;
                        if (obj.Equals(ValueCheck))
                        {
                            FuncVal = true;
                            break;
                        }
                        ValueCheckIdx += 1;
                    }
                }
                else
                {

                    // Items that IsObject counts as objects are skipped but still counted in
                    // ValueCheckIdx, a 1-based position; the rest compare as lowercased text, so
                    // ValueCheck "ABC" matches an item "abc".
                    ValueCheckIdx = 1;
                    foreach (var defType in nC)
                    {
                        if (!Utils.IsObject(defType))
                        {
                            if (defType.ToStr().LCase() == ValueCheck.LCase())
                            {
                                FuncVal = true;
                                break;
                            }
                        }
                        ValueCheckIdx += 1;
                    }
                }
            }

            return FuncVal;
        }
        /// <summary>
        /// Null gives the empty string, and other values go through Convert.ToString, which formats
        /// numbers with the current culture.
        /// </summary>
        public static string ToStr(this object Expression)
        {
            if (Expression == null)
            {
                return "";
            }
            else
            {
                return Convert.ToString(Expression);
            }
        }
        /// <summary>
        /// Both sides are turned to text and matched as a Like pattern ignoring case: "ABC" with
        /// "a*" gives true.
        /// </summary>
        public static bool LikeInsensitive(this object left, object right)
        {
            return LikeOperator.LikeString(left.ToString(), right.ToString(), Microsoft.VisualBasic.CompareMethod.Text);
        }
        public static bool Like(this string left, string right)
        {
            // Binary comparison: the pattern match is case-sensitive.
            return LikeOperator.LikeString(left, right, Microsoft.VisualBasic.CompareMethod.Binary);
        }
        public static bool IsObject(this object Expression)
        {
            return Utils.IsObject(Expression);
        }
        /// <summary>
        /// Compare is cast by number, so CurrentCulture (0) gives Binary and
        /// CurrentCultureIgnoreCase (1) gives Text. Positions are 1-based and 0 means not found:
        /// "abcabc".InStr("c") gives 3, and with Start 4 it gives 6.
        /// </summary>
        public static int InStr(this string String1, string String2, int Start = 1, StringComparison Compare = StringComparison.CurrentCulture)
        {
            return Strings.InStr(Start, String1, String2, (Microsoft.VisualBasic.CompareMethod)Compare);
        }
        public static string Left(this string Str, int Length)
        {
            // Clamps the length to the text, so Left("ab", 5) gives "ab".
            Length = (Str.Length < Length) ? Str.Length : Length;
            return Str.Substring(0, Length);
        }
        /// <summary>
        /// The value is cast to string, so this works only on text.
        /// </summary>
        public static int Len(this object String)
        {
            string s = (string)String;
            return s.Length;
        }
        /// <summary>
        /// Start is 1-based as in Basic: Mid("abcdef", 2, 3) gives "bcd". Without a length, or
        /// with one that runs past the end, it gives the rest of the text.
        /// </summary>
        public static string Mid(this string Str, int Start, int Length = -1)
        {
            return Length < 0 ? Strings.Mid(Str, Start) : Strings.Mid(Str, Start, Length);
        }
        public static string TrimB(this string String)
        {
            return String.Trim();
        }
        public static string LCase(this string String)
        {
            return String.ToLower();
        }
        /// <summary>
        /// A double passes through unchanged. A string is parsed, and a failed parse gives 0. Any
        /// other type is converted as a number.
        /// </summary>
        public static double ToDbl(this object Expression)
        {
            if (Expression.GetType() == typeof(double))
                return (double)Expression;
            if (!(Expression is string))
                return Convert.ToDouble(Expression);

            if (Double.TryParse((string)Expression, out double result))
                return result;

            return 0;
        }
        /// <summary>
        /// A string is parsed as a whole number ("12" gives 12, "1.5" or "x" gives 0), and other
        /// types go through Convert.ToInt32, which rounds halves to even: 2.5 gives 2.
        /// </summary>
        public static int ToInt(this object Expression)
        {
            if (Expression.GetType().Name == "Int32")
                return (int)Expression;
            if (!(Expression is string))
                return Convert.ToInt32(Expression);

            if (Int32.TryParse((string)Expression, out int result))
                return result;

            return 0;
        }
        /// <summary>
        /// Anything but a bool is turned to text and parsed, so "True" gives true but the number 1,
        /// whose text is "1", gives false.
        /// </summary>
        public static bool ToBool(this object Expression)
        {
            if (Expression.GetType().Name != "Boolean")
            {
                Boolean.TryParse(Convert.ToString(Expression), out bool result);
                return result;
            }
            else
            {
                return (bool)Expression;
            }
        }
        /// <summary>
        /// Casts to string and parses the whole text: "3.5" gives 3.5, "12abc" gives 0.
        /// </summary>
        public static double ToVal(this object Expression)
        {
            if (Double.TryParse((string)Expression, out double result))
                return result;
            return 0;
        }
        /// <summary>
        /// Gives the full type name, such as "System.String" for text.
        /// </summary>
        public static string GetTypeName(this object Expression)
        {
            return Expression.GetType().FullName;
        }
        public static string Right(this string Str, int Length)
        {
            // Takes the last Length characters: Right("abcdef", 2) gives "ef", Right("ef", 5) "ef".
            return Strings.Right(Str, Length);
        }
        public static string ReplaceStr(this string Expression, string Find, string Replacement, int Start = 1, int Count = -1, StringComparison Compare = StringComparison.CurrentCulture)
        {
            // Basic's Replace, which gives null for empty text; Compare is cast as in InStr.
            return Strings.Replace(Expression, Find, Replacement, Start, Count, (Microsoft.VisualBasic.CompareMethod)Compare) ?? "";
        }
        /// <summary>
        /// Start -1 searches from the end, and Compare is not passed on: the search always uses
        /// Text comparison, so "abXb".InStrRev("x") gives 3.
        /// </summary>
        public static int InStrRev(this string StringCheck, string StringMatch, int Start = -1, StringComparison Compare = StringComparison.CurrentCulture)
        {
            return Strings.InStrRev(StringCheck, StringMatch, Start, Microsoft.VisualBasic.CompareMethod.Text);
        }
        /// <summary>
        /// Chr of a character code: Char(65) gives "A".
        /// </summary>
        public static string Char(this int CharCode)
        {
            return Strings.Chr(CharCode).ToString();
        }
        /// <summary>
        /// Strings are parsed with the current culture, and null gives 0.
        /// </summary>
        public static decimal ToDec(this object Expression)
        {
            return Convert.ToDecimal(Expression);
        }
        /// <summary>
        /// The value must be a boxed double; Fix truncates toward zero, so -2.7 gives -2.
        /// </summary>
        public static double Fix(this object Number)
        {
            return Conversion.Fix((double)Number);
        }
        /// <summary>
        /// 5 gives "5", and null gives the empty string.
        /// </summary>
        public static string Str(this object Number)
        {
            return Convert.ToString(Number);
        }
        public static string UCase(this string String)
        {
            return String.ToUpper();
        }
        /// <summary>
        /// A string that fails to parse gives new DateTime(), which is DateTime.MinValue; a
        /// non-string throws at the cast.
        /// </summary>
        public static DateTime ToDateTime(this object Expression)
        {
            return DateTime.TryParse((string)Expression, out DateTime result) ? result : new DateTime();
        }
        /// <summary>
        /// Each character of Delimiter is a separator of its own, so "a--b".Split("--") gives "a",
        /// "", "b".
        /// </summary>
        public static string[] Split(this string Expression, string Delimiter)
        {
            return Expression.Split(Delimiter.ToCharArray());
        }
    }
}
