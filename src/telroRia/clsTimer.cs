/*
 * Reads the performance-counter frequency through kernel32 when constructed and keeps it as a
 * double in m_crFrequency. LI2Double joins the two 32-bit halves of the LARGE_INTEGER result.
 */
using MigrationSupport;
using Microsoft.VisualBasic;
using System;
using System.Runtime.InteropServices;


namespace telroRia
{
    public class clsTimer : IDisposable
    {
        /// <summary>
        /// Mirrors the Windows 64-bit LARGE_INTEGER as two signed 32-bit halves, low part first.
        /// </summary>
        private struct LARGE_INTEGER
        {
            public int lowpart;
            public int highpart;
        }

        private const long TWO_32 = 4294967296L;

        [DllImport("kernel32")]
        private static extern int QueryPerformanceFrequency(ref LARGE_INTEGER lpFrequency);

        public Collection ObservationsT = new Collection();
        public Collection ObservationsN = new Collection();

        public clsTimer()
        {
            Class_Initialize();
        }

        private void Class_Initialize()
        {
            var LI = default(LARGE_INTEGER);
            LI = default(LARGE_INTEGER);
            QueryPerformanceFrequency(ref LI);
            m_crFrequency = LI2Double(LI);
        }

        /// <summary>
        /// A negative lowpart is its unsigned value minus 2^32, so 2^32 is added back: lowpart -1
        /// becomes 4294967295. The highpart is then scaled by TWO_32 and added.
        /// </summary>
        private double LI2Double(LARGE_INTEGER LI)
        {
            double Low = 0;
            Low = LI.lowpart;
            if (Low < 0)
            {
                Low = Low + 4.294967296E+09;
            }

            return LI.highpart * TWO_32 + Low;
        }

        /// <summary>
        /// Counter ticks per second, set once in Class_Initialize.
        /// </summary>
        private double m_crFrequency = 0;

        #region Standard dispose stuff

        private bool _disposed = false; // To detect redundant calls

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            if (disposing)
            {
                Class_Terminate();
            }

            _disposed = true;
        }

        private void Class_Terminate()
        {
        }

        #endregion
    }
}
