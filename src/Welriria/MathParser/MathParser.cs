/*
 * Turns a formula string into a tree of nodes and evaluates it, by recursive descent. The
 * Expression setter resets the shared cursor m_Pos and calls ParseComparison. Each level calls the
 * next tighter one for its operands (concat, additive, term, power, unary, primary) and loops over
 * its own operators, so they associate to the left. Operators become NParamNode objects over small
 * lambdas, functions come from a name table built once by reflection, and literals become
 * BasicNode objects. The tree is stored only once the whole text is consumed, and Expression must
 * be set before ValueAsDouble is read, since m_Root starts null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Welriria.MathParser
{
	/// <summary>
	/// Parses a formula into a tree of nodes and evaluates it. Operators, from lowest to highest
	/// precedence: comparisons (= &lt;&gt; &lt; &gt; &lt;= &gt;=, giving 1 or 0), &amp; joining
	/// text, + -, * /, ^ and unary minus, as in a spreadsheet. Functions are the __name classes,
	/// called by name in any case; TRUE and FALSE are 1 and 0.
	/// </summary>
	public class MathParser
	{
		/// <summary>
		/// Built once, when the class is first used; lookups ignore case, so if, IF and If find the
		/// same function.
		/// </summary>
		private static readonly Dictionary<string, IFunction> Functions = FindFunctions();
		private static readonly Translator Messages = new Translator(new Dictionary<string, string>
		{
			{ "err_empty", "The expression is empty." },
			{ "err_unexpected", "Unexpected '{0}' in the expression." },
			{ "err_end", "The expression ends too early." },
			{ "err_paren", "A ')' is missing." },
			{ "err_function", "Unknown function '{0}'." },
			{ "err_params", "The function '{0}' takes {1} parameters." },
			{ "err_variable", "Unknown variable '{0}'." },
		});

		private string m_Expression = "";
		private Node m_Root;
		/// <summary>
		/// Cursor into m_Expression shared by all the Parse and Read methods; each leaves it just
		/// past what it consumed, and it is reset only when Expression is set.
		/// </summary>
		private int m_Pos;

		public bool OptimizationOn;
		public VariableDelegate VariableResolver;

		/// <summary>
		/// Setting the expression parses it; a formula that cannot be read throws ParserException.
		/// </summary>
		public string Expression
		{
			get { return m_Expression; }
			set
			{
				// The text is stored before parsing, so after a ParserException the getter returns
				// the rejected text while m_Root still holds the previous tree.
				m_Expression = value ?? "";
				m_Pos = 0;
				if (m_Expression.Trim() == "")
					throw Error("err_empty", "", "");
				Node root = ParseComparison();
				SkipSpaces();
				// Text left over means two operands stood with no operator between them: in "2 3"
				// parsing stops after 2, and "3" is reported.
				if (m_Pos < m_Expression.Length)
					throw Error("err_unexpected", m_Expression.Substring(m_Pos, 1), m_Expression.Substring(m_Pos));
				m_Root = root;
			}
		}

		/// <summary>
		/// Evaluates the parsed tree; with OptimizationOn its constant parts are folded first.
		/// </summary>
		public double ValueAsDouble
		{
			get
			{
				if (OptimizationOn)
					m_Root = OptimizeNode(m_Root);
				return m_Root.GetValueAsDouble();
			}
		}

		public static double ToDouble(IConvertible value)
		{
			// The invariant culture keeps the decimal point fixed, so 1.5 never becomes 1,5 under
			// another locale; null counts as 0, and in ToString as empty text.
			return value == null ? 0d : value.ToDouble(CultureInfo.InvariantCulture);
		}

		public static string ToString(IConvertible value)
		{
			return value == null ? "" : value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A function node whose children are all constants, and whose function is not random,
		/// cannot change, so it becomes a constant.
		/// </summary>
		public static Node OptimizeNode(Node node)
		{
			// node.Optimize runs first, so the child check below sees the children as they are
			// after it; only this node itself is replaced here.
			node.Optimize();
			NParamNode functionNode = node as NParamNode;
			// Anything other than a function or operator node is returned unchanged, and so is a
			// node calling __rnd.
			if (functionNode == null || functionNode.fPtr is __rnd)
				return node;
			foreach (Node child in functionNode.nodes)
			{
				if (!(child is BasicNode))
					return node;
			}
			// Evaluated once here. A function with no arguments also passes the loop, so it is
			// folded too unless it is __rnd.
			return new BasicNode(functionNode.GetValue());
		}

		private static Dictionary<string, IFunction> FindFunctions()
		{
			Dictionary<string, IFunction> functions = new Dictionary<string, IFunction>(StringComparer.OrdinalIgnoreCase);
			foreach (Type type in typeof(MathParser).Assembly.GetTypes())
			{
				// A class is registered only if it is in this namespace, its name starts with two
				// underscores and it implements IFunction. The key drops the underscores, so a
				// class __sum would be called as SUM. Two such names differing only in case would
				// make Add throw while the class initializes.
				if (type.Namespace == typeof(MathParser).Namespace && type.Name.StartsWith("__") && typeof(IFunction).IsAssignableFrom(type))
					functions.Add(type.Name.Substring(2), (IFunction)Activator.CreateInstance(type));
			}
			return functions;
		}

		private ParserException Error(string key, string param, string errPart)
		{
			return new ParserException(Messages.getMessage(key, param), errPart, m_Expression);
		}

		private ParserException Error(string key, string param0, string param1, string errPart)
		{
			return new ParserException(Messages.getMessage(key, param0, param1), errPart, m_Expression);
		}

		private static NParamNode Operator(TwoParamFunc func, Node left, Node right)
		{
			// The left operand is child 0, so the lambda's x is the left side.
			return new NParamNode(new Node[] { left, right }, new TwoParamFuncAdapter(func));
		}

		private void SkipSpaces()
		{
			while (m_Pos < m_Expression.Length && char.IsWhiteSpace(m_Expression[m_Pos]))
				m_Pos++;
		}

		/// <summary>
		/// Takes the first of the operators that stands at the current position, or null.
		/// </summary>
		private string TakeOperator(params string[] operators)
		{
			SkipSpaces();
			foreach (string op in operators)
			{
				// Candidates are tried in the order given and the first match wins, so callers
				// list longer operators before their prefixes; only op.Length characters are
				// compared, so "<" matches at the start of "<5".
				if (string.CompareOrdinal(m_Expression, m_Pos, op, 0, op.Length) == 0)
				{
					m_Pos += op.Length;
					return op;
				}
			}
			return null;
		}

		private static int Compare(IParameter x, IParameter y)
		{
			// Two texts compare without case, so "abc"="ABC" gives 1. Any other pair compares as
			// doubles, exactly: 0.1+0.2 is 0.30000000000000004, so "0.1+0.2=0.3" gives 0.
			if (x.GetValue() is string && y.GetValue() is string)
				return string.Compare(x.GetValueAsString(), y.GetValueAsString(), StringComparison.OrdinalIgnoreCase);
			return x.GetValueAsDouble().CompareTo(y.GetValueAsDouble());
		}

		private Node ParseComparison()
		{
			Node left = ParseConcat();
			string op;
			// The two-character operators come first; otherwise "3<=2" would take "<" and then
			// fail on "=". Comparisons chain left to right: 1<2<3 is (1<2)<3, that is 1<3, giving
			// 1.
			while ((op = TakeOperator("<>", "<=", ">=", "=", "<", ">")) != null)
			{
				Node right = ParseConcat();
				switch (op)
				{
					case "=": left = Operator((x, y) => Compare(x, y) == 0 ? 1 : 0, left, right); break;
					case "<>": left = Operator((x, y) => Compare(x, y) != 0 ? 1 : 0, left, right); break;
					case "<": left = Operator((x, y) => Compare(x, y) < 0 ? 1 : 0, left, right); break;
					case ">": left = Operator((x, y) => Compare(x, y) > 0 ? 1 : 0, left, right); break;
					case "<=": left = Operator((x, y) => Compare(x, y) <= 0 ? 1 : 0, left, right); break;
					default: left = Operator((x, y) => Compare(x, y) >= 0 ? 1 : 0, left, right); break;
				}
			}
			return left;
		}

		/// <summary>
		/// Text is joined with the ampersand (STR_CONCAT_OP.AMPERSAND).
		/// </summary>
		private Node ParseConcat()
		{
			Node left = ParseAdditive();
			while (TakeOperator("&") != null)
				left = new NParamNode(new Node[] { left, ParseAdditive() }, Functions["concat"]);
			return left;
		}

		private Node ParseAdditive()
		{
			Node left = ParseTerm();
			string op;
			// + and - share one loop, so 8-4-1 is (8-4)-1 = 3, not 8-(4-1).
			while ((op = TakeOperator("+", "-")) != null)
			{
				Node right = ParseTerm();
				if (op == "+")
					left = Operator((x, y) => x.GetValueAsDouble() + y.GetValueAsDouble(), left, right);
				else
					left = Operator((x, y) => x.GetValueAsDouble() - y.GetValueAsDouble(), left, right);
			}
			return left;
		}

		private Node ParseTerm()
		{
			Node left = ParsePower();
			string op;
			while ((op = TakeOperator("*", "/")) != null)
			{
				Node right = ParsePower();
				// Division is done in doubles, so dividing by 0 gives Infinity or NaN instead of
				// throwing.
				if (op == "*")
					left = Operator((x, y) => x.GetValueAsDouble() * y.GetValueAsDouble(), left, right);
				else
					left = Operator((x, y) => x.GetValueAsDouble() / y.GetValueAsDouble(), left, right);
			}
			return left;
		}

		private Node ParsePower()
		{
			Node left = ParseUnary();
			// ^ also groups to the left, so 2^3^2 is (2^3)^2 = 64. Both sides come from
			// ParseUnary, which lets 2^-1 read as 2^(-1) = 0.5.
			while (TakeOperator("^") != null)
				left = Operator((x, y) => Math.Pow(x.GetValueAsDouble(), y.GetValueAsDouble()), left, ParseUnary());
			return left;
		}

		/// <summary>
		/// A minus sign binds tighter than ^, as in a spreadsheet: -2^2 is 4.
		/// </summary>
		private Node ParseUnary()
		{
			string op = TakeOperator("-", "+");
			if (op == null)
				return ParsePrimary();
			// Signs nest through the recursion, so --3 is 3 and -+3 is -3; a leading + adds no
			// node.
			Node operand = ParseUnary();
			if (op == "+")
				return operand;
			return new NParamNode(new Node[] { operand }, new OneParamFuncAdapter(x => -x.GetValueAsDouble()));
		}

		private Node ParsePrimary()
		{
			SkipSpaces();
			if (m_Pos >= m_Expression.Length)
				throw Error("err_end", "", "");
			char c = m_Expression[m_Pos];
			int start = m_Pos;
			if (c == '(')
			{
				m_Pos++;
				Node inner = ParseComparison();
				// The error part starts at the opening parenthesis, so for "(1+2" the whole text
				// from "(" is shown.
				if (TakeOperator(")") == null)
					throw Error("err_paren", "", m_Expression.Substring(start));
				return inner;
			}
			if (c == '"')
				return new BasicNode(ReadString());
			// A leading dot also starts a number, as in .5, which is why a name cannot start with
			// a digit or a dot.
			if (char.IsDigit(c) || c == '.')
				return new BasicNode(ReadNumber());
			if (!char.IsLetter(c) && c != '_')
				throw Error("err_unexpected", c.ToString(), m_Expression.Substring(m_Pos));

			// Names may hold letters, digits, '_' and '.', so a.b is read as one name.
			while (m_Pos < m_Expression.Length && (char.IsLetterOrDigit(m_Expression[m_Pos]) || m_Expression[m_Pos] == '_' || m_Expression[m_Pos] == '.'))
				m_Pos++;
			string name = m_Expression.Substring(start, m_Pos - start);
			// TakeOperator skips spaces first, so "SUM (1)" is still a call; this check comes
			// before TRUE and FALSE, so TRUE() is looked up as a function.
			if (TakeOperator("(") != null)
				return ParseFunction(name, start);
			if (name.Equals("TRUE", StringComparison.OrdinalIgnoreCase))
				return new BasicNode(1d);
			if (name.Equals("FALSE", StringComparison.OrdinalIgnoreCase))
				return new BasicNode(0d);
			// Without a resolver, an unknown name fails while parsing; with one, the name is only
			// wrapped in an UnknownVarNode together with this parser, and no lookup is made here.
			if (VariableResolver == null)
				throw Error("err_variable", name, name);
			return new UnknownVarNode(this, name);
		}

		private Node ParseFunction(string name, int start)
		{
			IFunction function;
			if (!Functions.TryGetValue(name, out function))
				throw Error("err_function", name, m_Expression.Substring(start));
			List<Node> arguments = new List<Node>();
			// A ')' right after '(' gives an empty argument list, as in F().
			if (TakeOperator(")") == null)
			{
				do
				{
					arguments.Add(ParseComparison());
				} while (TakeOperator(",") != null);
				if (TakeOperator(")") == null)
					throw Error("err_paren", "", m_Expression.Substring(start));
			}
			int count = function.GetNumberOfParams();
			// A count of -1 accepts any number of arguments; any other count must match exactly.
			if (count != -1 && count != arguments.Count)
				throw Error("err_params", name, count.ToString(), m_Expression.Substring(start));
			return new NParamNode(arguments.ToArray(), function);
		}

		/// <summary>
		/// Reads a number in the invariant culture, as the solver writes it: 4.00000000000000000,
		/// 1.5E-05.
		/// </summary>
		private double ReadNumber()
		{
			int start = m_Pos;
			// Digits and dots are read greedily, so 1.2.3 is taken whole and TryParse then rejects
			// it.
			while (m_Pos < m_Expression.Length && (char.IsDigit(m_Expression[m_Pos]) || m_Expression[m_Pos] == '.'))
				m_Pos++;
			// An E is taken only when digits follow, after an optional sign. In 1.5E-05 the
			// exponent index steps from '-' to '0' and the cursor ends after 05. In 2E the E stays
			// unread and is later reported as unexpected.
			if (m_Pos < m_Expression.Length && (m_Expression[m_Pos] == 'E' || m_Expression[m_Pos] == 'e'))
			{
				int exponent = m_Pos + 1;
				if (exponent < m_Expression.Length && (m_Expression[exponent] == '+' || m_Expression[exponent] == '-'))
					exponent++;
				if (exponent < m_Expression.Length && char.IsDigit(m_Expression[exponent]))
				{
					m_Pos = exponent;
					while (m_Pos < m_Expression.Length && char.IsDigit(m_Expression[m_Pos]))
						m_Pos++;
				}
			}
			string text = m_Expression.Substring(start, m_Pos - start);
			double number;
			// A lone "." also fails here.
			if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
				throw Error("err_unexpected", text, text);
			return number;
		}

		/// <summary>
		/// Reads a quoted text; a doubled quote stands for one quote.
		/// </summary>
		private string ReadString()
		{
			int start = m_Pos;
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			// Skips the opening quote; start still points at it for the error part.
			m_Pos++;
			while (true)
			{
				if (m_Pos >= m_Expression.Length)
					throw Error("err_end", "", m_Expression.Substring(start));
				char c = m_Expression[m_Pos++];
				if (c == '"')
				{
					// A quote followed by another quote stands for one quote: the second is
					// skipped and one is appended, so "say ""hi""" reads as say "hi". Otherwise
					// the quote closes the text.
					if (m_Pos >= m_Expression.Length || m_Expression[m_Pos] != '"')
						return text.ToString();
					m_Pos++;
				}
				text.Append(c);
			}
		}
	}
}
