using System.Runtime.CompilerServices;

namespace Excel
{
    /// <summary>
    ///     指定对单元格区域的引用的风格。
    /// </summary>
    public enum XlReferenceStyle
    {
        /// <summary>
        ///     指定风格为 A1 引用。
        /// </summary>
        xlA1 = 1,
        /// <summary>
        ///     指定风格为 R1C1 引用。
        /// </summary>
        xlR1C1 = -4150
    }
}
