/*
 * Decision settings and a variable-length limit; only DeveloperMode is a mutable static, and the
 * rest are compile-time constants.
 */
namespace telroRia
{
    public static class DecisionConstants
    {
        public const bool dSkipErrorEqns = false;
        public const bool dAutoPathUnconnectedNodes = true;
        public const bool dAllowVirtualNVUs = false;
        public const int MaxVariableLength = 30;
        public static bool DeveloperMode = false;
    }
}
