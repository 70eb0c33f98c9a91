namespace MigrationSupport
{
    public class GlobalException
    {
        /// <summary>
        /// Always returns null, and assignments are ignored, so members cannot be reached through
        /// it.
        /// </summary>
        public static GlobalExceptionInstance Instance
        {
            get => null;
            set
            {

            }
        }

        public static void Clear ()
        {
        }

        public static void Initialize (object excp)
        {
        }
    }
}
