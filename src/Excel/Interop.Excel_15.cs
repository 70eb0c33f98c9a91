namespace Excel
{
    /// <summary>
    ///     The style of references to a range of cells.
    /// </summary>
    public enum XlReferenceStyle
    {
        /// <summary>
        ///     A1-style references.
        /// </summary>
        xlA1 = 1,
        /// <summary>
        ///     R1C1-style references.
        /// </summary>
        xlR1C1 = -4150
    }
}
