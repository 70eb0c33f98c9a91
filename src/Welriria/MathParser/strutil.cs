/*
 * Static string helpers that replace or remove every non-overlapping occurrence of a string or
 * char. They scan left to right with IndexOf and copy the untouched spans into a StringBuilder.
 * All four overloads share the same loop and return src itself when it is null or holds no match.
 */
namespace Welriria.MathParser
{
    public sealed class StrUtil
    {
        /// <summary>
        /// Example: Replace("a+b+c", "+", "-") finds 1, copies "a" and "-", resumes at 2, finds 3,
        /// copies "b" and "-", resumes at 4, finds none, then appends "c" to give "a-b-c".
        /// </summary>
        public static string Replace(string src, string from, string to)
        {
            var index = 0;
            // Scanning resumes after each match, so "aaa" with from "aa" and to "b" gives "ba"; a
            // null from makes IndexOf throw.
            if (src != null && (index = src.IndexOf(from)) != -1)
            {
                var chars = src.ToCharArray();
                // The capacity of src's length is only a starting size; the builder grows when to
                // is longer than from.
                var sb = new System.Text.StringBuilder(chars.Length);
                var startIndex = 0;
                var fromLen = from.Length;

                while (true)
                {
                    sb.Append(chars, startIndex, index - startIndex);
                    sb.Append(to);
                    startIndex = index + fromLen;
                    index = src.IndexOf(from, startIndex);

                    if (index == -1)
                    {
                        break;
                    }
                }

                // Copies the tail after the last match, which is empty when src ends with from.
                sb.Append(chars, startIndex, chars.Length - startIndex);
                return sb.ToString();
            }
            return src;
        }

        /// <summary>
        /// Removes every occurrence of from: "1,000,000" with ',' gives "1000000".
        /// </summary>
        public static string Replace(string src, char from)
        {
            int index;
            if (src != null && (index = src.IndexOf(from)) != -1)
            {
                var chars = src.ToCharArray();
                var sb = new System.Text.StringBuilder(chars.Length);
                int startIndex = 0;

                while (true)
                {
                    sb.Append(chars, startIndex, index - startIndex);
                    // Skips the one matched char without appending anything in its place.
                    startIndex = index + 1;
                    index = src.IndexOf(from, startIndex);

                    if (index == -1)
                    {
                        break;
                    }
                }

                sb.Append(chars, startIndex, chars.Length - startIndex);
                return sb.ToString();
            }
            else
            {
                return src;
            }
        }

        /// <summary>
        /// Same loop as the string-to-string overload, but it appends a single char per match, so
        /// "a::b" with "::" and '-' gives "a-b".
        /// </summary>
        public static string Replace(string src, string from, char to)
        {
            var index = 0;
            if (src != null && (index = src.IndexOf(from)) != -1)
            {
                var chars = src.ToCharArray();
                var sb = new System.Text.StringBuilder(chars.Length);
                var startIndex = 0;
                var fromLen = from.Length;

                while (true)
                {
                    sb.Append(chars, startIndex, index - startIndex);
                    sb.Append(to);
                    startIndex = index + fromLen;
                    index = src.IndexOf(from, startIndex);

                    if (index == -1)
                    {
                        break;
                    }
                }

                sb.Append(chars, startIndex, chars.Length - startIndex);
                return sb.ToString();
            }
            else
            {
                return src;
            }
        }

        /// <summary>
        /// Replaces each matching char with a string, advancing one position past every match.
        /// </summary>
        public static string Replace(string src, char from, string to)
        {
            int index;
            if (src != null && (index = src.IndexOf(from)) != -1)
            {
                var chars = src.ToCharArray();
                var sb = new System.Text.StringBuilder(chars.Length);
                int startIndex = 0;

                while (true)
                {
                    sb.Append(chars, startIndex, index - startIndex);
                    sb.Append(to);
                    startIndex = index + 1;
                    index = src.IndexOf(from, startIndex);

                    if (index == -1)
                    {
                        break;
                    }
                }

                sb.Append(chars, startIndex, chars.Length - startIndex);
                return sb.ToString();
            }
            else
            {
                return src;
            }
        }
    }
}
