namespace MigrationSupport
{
    public class GlobalException
    {
        /// <summary>
        /// The error object, as Basic's Err: it holds the last error that ResumeNext caught, until
        /// Clear.
        /// </summary>
        public static GlobalExceptionInstance Instance { get; set; } = new GlobalExceptionInstance();

        public static void Clear ()
        {
            Instance.Clear();
        }

        /// <summary>
        /// Records the exception: the number given to RaiseGlobalException, else its HResult.
        /// </summary>
        public static void Initialize (object excp)
        {
            System.Exception exception = (System.Exception)excp;
            Instance.Number = exception.Data["Number"] is int number ? number : exception.HResult;
            Instance.Description = exception.Message;
        }
    }
}
