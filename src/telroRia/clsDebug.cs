namespace telroRia
{
    /// <summary>
    /// Debug checks and messages, sent to System.Diagnostics.Debug.
    /// </summary>
    public class clsDebug
    {
        public void Assert(bool Condition)
        {
            System.Diagnostics.Debug.Assert(Condition);
        }

        public void Printe(string Message)
        {
            System.Diagnostics.Debug.WriteLine(Message);
        }
    }
}
