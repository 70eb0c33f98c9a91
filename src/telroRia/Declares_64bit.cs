namespace telroRia
{
    /// <summary>
    /// The system calls the program declares, over the .NET runtime.
    /// </summary>
    public static class Declares_64bit
    {
        /// <summary>
        /// Milliseconds since the system started.
        /// </summary>
        public static int GetTickCount()
        {
            return System.Environment.TickCount;
        }

        /// <summary>
        /// Writes the temporary folder, with its trailing separator, into the caller's buffer and
        /// returns its length; a buffer too small is left alone and the needed length returned.
        /// </summary>
        public static unsafe int GetTempPath(int nBufferLength, string lpBuffer)
        {
            string tempPath = System.IO.Path.GetTempPath();
            if (tempPath.Length > nBufferLength || tempPath.Length > lpBuffer.Length)
                return tempPath.Length + 1;
            fixed (char* buffer = lpBuffer)
            {
                for (int i = 0; i < tempPath.Length; i++)
                    buffer[i] = tempPath[i];
            }
            return tempPath.Length;
        }

        /// <summary>
        /// The type name of the tag at the center of a product set.
        /// </summary>
        public static string ProductSetCenterMastName()
        {
            return "Product Set Center";
        }
    }
}
