/*
 * File open modes and tristate codes; TristateUseDefault and TristateMixed share -2, so they
 * compare equal.
 */
namespace Scripting
{
    public enum IOMode
    {
        ForReading = 1,

        ForWriting = 2,

        ForAppending = 8,
    }

    public enum Tristate
    {
        TristateTrue = -1,

        TristateFalse = 0,

        TristateUseDefault = -2,

        TristateMixed = -2,
    }
}
