/*
 * Collects trace items in ColObj only while tracing is on. With a Parent set, either the parent's
 * TraceShp or the global full-solve trace flag turns logging on; without a Parent, only the global
 * flag does. Items with an empty key are appended without a key, and all others go through the
 * keyed collection helper.
 */
using Microsoft.VisualBasic;
using System;
using System.Runtime.InteropServices;

namespace telroRia
{
	[ProgId("telroRia.clseNVULog")]
	public class clseNVULog : IDisposable
	{
		public clseNVU Parent = null;
		public Collection ColObj = new Collection();

		public clseNVULog()
		{
			this.Class_Initialize();
		}

		private void Class_Initialize()
		{
		}

		public object Add(object Item, string Key = "")
		{
			if(this.Parent != null)
			{
				if(this.Parent.TraceShp != null || eVSMCalc.gFullSolveTrace)
				{
					if(Key == "")
					{
						this.ColObj.Add(Item);
					}
					else
					{
						QUAVEZACollections.AddItemToCollection(this.ColObj, Item, Key, false, false);

					}
				}
			}
			else
			{
				if(eVSMCalc.gFullSolveTrace)
				{
					if(Key == "")
					{
						this.ColObj.Add(Item);
					}
					else
					{
						QUAVEZACollections.AddItemToCollection(this.ColObj, Item, Key, false, false);

					}
				}
			}

			// Always returns null, so callers cannot tell whether the item was stored or skipped.
			return null;
		}
		public object Item()
		{
			return null;
		}

		private bool _disposed = false;
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Repeated Dispose calls return here, so Class_Terminate runs at most once.
			if(_disposed)
				return;
			if(disposing)
			{
				Class_Terminate();
			}
			_disposed = true;
		}

		private void Class_Terminate()
		{
		}

	}
}
