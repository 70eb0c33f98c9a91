/*
 * Exposes a COM-visible spreadsheet holder with a Sheet object, option flags, Groups and
 * Properties collections, and private buffers for cell values, formulae, comments and formats.
 * Both construction and disposal set Sheet to null.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;

namespace telroRia
{
	/// <summary>
	/// AutoDual exposes the public fields and methods to COM clients through a dual interface under
	/// this fixed GUID.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual), Guid("E23B9DBA-B7B3-411A-AC95-B6F66325A8AB"), ComVisible(true)]
	[ProgId("telroRia.clseSpreadsheet")]
	public class clseSpreadsheet : IDisposable
	{
		public object Sheet = null;
		private object[] Values = null;
		/// <summary>
		/// Formulae is two-dimensional, while the values, comments and formats buffers are
		/// one-dimensional.
		/// </summary>
		private object[,] Formulae = null;
		private object[] Comments = null;
		private object[] Formats = null;
		public bool FormatsAreColorIndex = false;
		private int NumRows = 0;
		private int NumCols = 0;
		public Collection Groups = new Collection();
		public Collection Properties = new Collection();
		public bool WriteCommentsToHiddenSheet = false;
		public bool DebugMode = false;
		/// <summary>
		/// Trim data from input sheet
		/// </summary>
		public bool TrimInput = false;

		public clseSpreadsheet()
		{
			Class_Initialize();
		}

		private void Class_Initialize()
		{
			Sheet = null;
		}

		private bool _disposed = false;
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
			// Only the reference is dropped; the sheet object itself is not closed or released
			// here.
			Sheet = null;
		}

	}
}
