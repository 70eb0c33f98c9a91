/*
 * Holds one unit of a clsUnitGraph: the name as first registered and the edges touching it at
 * either end, which AddConversion fills. Dispose only drops the Edges reference, and only its
 * first call does anything.
 */
using System;

namespace telroRia
{
    public class clsUnitNode : IDisposable
    {
        private bool _disposed = false;
        public string Unit = "";
        public Microsoft.VisualBasic.Collection Edges = new Microsoft.VisualBasic.Collection();

        public clsUnitNode()
        {
            Class_Initialize();
        }

        private void Class_Initialize()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    Class_Terminate();
                }
                _disposed = true;
            }
        }

        private void Class_Terminate()
        {
            Edges = null;
        }
    }
}
