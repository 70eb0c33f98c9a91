/*
 * Holds a named parser value that is either stored directly or, when a delegate is supplied,
 * computed on each read from the owning parser and the variable's name.
 */
namespace Welriria.MathParser
{
    class Variable
    {
        MathParser m_Parser;
        string m_Name;
        bool m_IsConstant;
        System.IConvertible m_Value;
        /// <summary>
        /// When non-null, this delegate overrides m_Value in GetRuntimeValue.
        /// </summary>
        VariableDelegate m_ValueProvider;
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
        public bool IsConstant
        {
            get { return m_IsConstant; }
            set { m_IsConstant = value; }
        }
        public System.IConvertible Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }
        public VariableDelegate ValueProvider
        {
            get { return m_ValueProvider; }
            set { m_ValueProvider = value; }
        }

        public System.IConvertible GetRuntimeValue()
        {
            // Each call invokes the provider anew, so results can change between reads; m_Value is
            // returned only when no provider is set.
            return (m_ValueProvider == null) ? m_Value : m_ValueProvider(m_Parser, m_Name);
        }
        /// <summary>
        /// Being private, it stops outside code from creating a Variable without a parser and name.
        /// </summary>
        private Variable() { }
        public Variable(MathParser parser, string aName, System.IConvertible newVal, VariableDelegate valueProvider)
        {
            m_Parser = parser;
            m_Name = aName;
            m_Value = newVal;
            m_ValueProvider = valueProvider;
        }
    }
}
