/*
 * Holds a shared static run-mode integer beside an enum naming three modes.
 */
namespace telroRia
{
    public static class eVSMBatch
    {
        public static int g_lRunMode;

        public enum g_eMode
        {
            Normal = 0,
            Batch = 1,
            NormalWithLog = 2,
        }
    }
}
