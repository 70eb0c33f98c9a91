/*
 * Rnd always returns 0, so every caller gets the same value.
 */
namespace MigrationSupport
{
    public class Rand
    {
        public static double Rnd()
        {
            return 0d;
        }

    }
}
