using System;
using Microsoft.VisualBasic;
using MigrationSupport;
namespace telroRia
{
	
	public class clsDistribution : IDisposable
	{
        private bool _disposed = false;
		
		public string Name = "";
		public Collection Parameters = null;
		public object NVUShape = null;
		public clseNVU NVU = null;
		public object Shape = null;
		public bool IsInteger = false;
		public bool IsVShape = false;
		
		public bool IsMultiList = false;
		public int ListSampleIdx = 0;
		public bool ListSampleOrdered = false;
		public Collection ListItems = new Collection();
		//indices for multi-list distributions
		public Collection ListIndices = new Collection();
		
		string m_sListVaryDefault = "";
		
		public clsDistribution()
		{
			Class_Initialize();
		}
		
		public bool SetValueForProduct(string ProductID, string Value)
		{
			bool functionReturnValue = false;
			
			//tie a value to a specific product in a summation type distribution
			//such as making the products in PBToSomeFullPerPartQtyEXP (which override INSTRER's) for s/w tools
			
			
			//notes:
			//since we are tracking by distro and not by index any further problem of matching the correct
			//value is eliminated.
			
			if (QUAVEZACollections.ItemExist_bln(ListItems, ProductID))
			{
				//sorta, overwrite previous if there
				ListItems.Remove(ProductID);
			}
			
			int ii = 0;
			if (QUAVEZACollections.ItemExist_bln(ListIndices, "", false, "", ref ProductID, ref ii))
			{
				//remove the place holder
				ListIndices.Remove(ii);
			}
			else if (QUAVEZACollections.ItemExist_bln(ListIndices, ProductID))
			{
				//already there, use it
				ListIndices.Remove(ProductID);
			}
			
			ListItems.Add(Value, ProductID);
			ListIndices.Add(ProductID, ProductID);
			
			return functionReturnValue;
		}
		
		public bool AddParameter(string Name, string Val)
		{
			bool functionReturnValue = false;
			
			functionReturnValue = eVSMNVUHideShow.AddKeyedProperty(Parameters, Val.TrimB(), Name, true, false);
			
			return functionReturnValue;
		}
		
		/// <summary>
		/// Draws one value from the distribution named in Name, matched case-insensitively. RandVal
		/// of zero or above is used as the probability; a negative RandVal means a fresh draw from
		/// Rand.Rnd. An unrecognised name yields 0.
		/// </summary>
		public double Sample_dbl(double RandVal = -1, bool AllowNegative = false, int SampleLoopCt = 0)
		{
			double functionReturnValue = 0;
			
			
			//*given random value between zero and one*, sample the specified distribution
			
			double dblSample = 0;
			
			dblSample = 0;
			
			switch (Strings.LCase(Name))
			{
				case "constant":
				case "fixed":
					dblSample = GetParameter("mean");
					break;
				case "list":
					if (ListItems.Count > 0)
					{
						dblSample = List_dbl(RandVal);
						if (!Bill.g_bRunOK) {
							return functionReturnValue;
						}
					}
					else
					{
						if (Shape != null) {
							QUAVEZAError.ShowWarning("No list data for distribution", Shape);
						} else {
							QUAVEZAError.ShowWarningNoShape("No list data for distribution", "", "", false, "Exiting the Function", MigrationSupport.Utils.MsgBoxStyle.Exclamation, "eVSM Warning", "Problem");
						}
						return functionReturnValue;
					}
					break;
				case "normal":
					dblSample = Normal_dbl(GetParameter("mean"), GetParameter("standarddeviation"), RandVal);
					break;
				case "exponential":
				case "expo": // 0.0.2.11
					dblSample = Exponential_dbl(GetParameter("lambda"), RandVal);
					break;
				case "triangular":
					dblSample = Triangular_dbl(GetParameter("min"), GetParameter("max"), GetParameter("mid"), RandVal);
					break;
				case "uniform":
					dblSample = Uniform_dbl(GetParameter("min"), GetParameter("max"), RandVal);
					break;
			}
			if (!Bill.g_bRunOK) {
				return functionReturnValue;
			}
			
			// Negative results are redrawn by recursion. Each level adds one to SampleLoopCt, so
			// at most 31 calls are made before giving up with 0.
			if (dblSample < 0 && ! AllowNegative)
			{
				//somethings are just impossible to replicate state machine style, so to make it work we will use a form
				//of the shotgun analogy and just try another sample
				//PartAssignment is a really bad, it requires negatives to get a full cycle in certain cases per part
				//and people who produce lists want the appropriate random numbers that match their slowed sample
				//we test resample counts so that it can't go forever
				
				SampleLoopCt++;
				if (SampleLoopCt > 30) {
					dblSample = 0;
					if (NVU != null) {
						NVU.TraceCol.Add("Sampled distribution 30 times and got negatives where not allowed, exiting with 0", "");
					}
					return functionReturnValue;
				}
				dblSample = Sample_dbl(RandVal, false, SampleLoopCt);
			}
			
			// Rounding happens after the negative check. Math.Round rounds half to even, so 2.5
			// becomes 2.
			if (IsInteger) {
				dblSample = Math.Round(dblSample, 0);
			}
			
			functionReturnValue = dblSample;
			return functionReturnValue;
		}
		
		public bool ShouldAllowNeg_bln(bool DefaultOpt = false)
		{
			bool functionReturnValue = false;
			
			
			//specifies whether a particular distribution should NOT allow negatives
			bool b = false;
			
			b = DefaultOpt;
			
			// Returns true for constant and list distributions. Any name not listed keeps
			// DefaultOpt.
			switch (Strings.LCase(Name))
			{
				case "constant":
				case "fixed":
					b = true;
					break;
				case "list":
					b = true;
					break;
				case "normal":
					b = GetParameter("mean") <= 0;
					break;
				case "exponential":
				case "expo": // 0.0.2.11
					b = GetParameter("lambda") < 0;
					break;
				case "triangular":
					b = GetParameter("min") < 0;
					break;
				case "uniform":
					b = GetParameter("min") < 0;
					break;
			}
			
			functionReturnValue = b;
			return functionReturnValue;
		}
		
		private double GetParameter(string Name, bool Strict = true)
		{
			double functionReturnValue = 0;
			
			
			//get it out
			if (QUAVEZACollections.ItemExist_bln(Parameters, Name)) {
				string sValue = Parameters[Name].ToStr();
				bool bUS = false;
				
				if (eVSMCalc.IsNumericUS_bln(sValue, ref bUS)) {
					functionReturnValue = eVSMCalc.UserStrValue(sValue);
				} else {
					if (Strict) {
						// A non-numeric value of "v" takes the value from NVU, or failing that
						// from NVUShape's text.
						if (sValue.LikeInsensitive("v") && (NVU != null || NVUShape != null)) {
							//when the thing is called "v" it is obviously a reference to the shape itsel
							if (NVU != null) {
								functionReturnValue = eVSMCalc.UserStrValue(NVU.CalculatedValue.ToStr());
							} else {
								functionReturnValue = eVSMCalc.UserStrValue(((object)((dynamic)NVUShape).Text).ToStr());
							}
						} else {
							if (Shape != null) {
								QUAVEZAError.ShowWarning("Invalid distribution parameter:" + Name, Shape);
								return functionReturnValue;
								
							}
						}
					} else {
						//that's okay during export for viz library
						functionReturnValue = 0;
					}
				}
			} else {
				// A missing parameter returns 0. A warning is shown only when Shape is set.
				if (Shape != null) {
					QUAVEZAError.ShowWarning("Invalid distribution parameter:" + Name, Shape);
					return functionReturnValue;
					
				}
			}
			
			return functionReturnValue;
		}
		
		private double List_dbl(double RandVal = -1)
		{
			double functionReturnValue = 0;
			
			//a named list of objects
			
			//should choose at random if a single index is given
			//should iterate in order if ListSampleOrdered is set
			
			functionReturnValue = 0;
			
			if (ListSampleOrdered) {
				//simple mode
				
				ListSampleIdx = ListSampleIdx + 1;
				if (ListSampleIdx > ListItems.Count) {
					//starts with 1
					ListSampleIdx = 1;
				}
				functionReturnValue = ListItems[ListSampleIdx].ToDbl();
			} else {
				//select at random
				
				//randval is set when a fixed sequence is desired and are experimenting with varying samples (such as Nth Group Distribution)
				
				float ii = 0;
				if (RandVal >= 0) {
					// Maps RandVal onto a 1-based index. With 5 items and RandVal 0.6, Round(2.4)
					// + 1 gives item 3.
					ii = (float) (Math.Round(RandVal * (ListItems.Count - 1), 0) + 1);
				} else {
					// Rounding a uniform draw on [1, Count] means the first and last items get
					// only half the weight of the others.
					ii = (float) (Math.Round(Uniform_dbl(1, ListItems.Count), 0));
				}
				
				object Value = ListItems[ii.ToInt()];
				Collection col = new Collection();
				if (MigrationSupport.Utils.IsNumeric(Value)) {
					if (RandVal < 0) {
						functionReturnValue = eVSMCalc.UserStrValue(ListItems[ii.ToInt()].ToStr());
					} else {
						// With a fixed RandVal, the index points into a sorted copy, so the same
						// RandVal always picks the same rank.
						col = tellaNorMakeKey.SortCollection_col2(ListItems, false, false);
						functionReturnValue = eVSMCalc.UserStrValue(col[ii.ToInt()].ToStr());
					}
				} else {
					//the value is a shape
					if (Shape != null) {
						QUAVEZAError.ShowWarning("Non-numeric data in list distribution", Shape);
					} else {
						QUAVEZAError.ShowWarningNoShape("Non-numeric data in list distribution", "", "", false, "Exiting the Function", MigrationSupport.Utils.MsgBoxStyle.Exclamation, "eVSM Warning", "Problem");
					}
					Bill.g_bRunOK = false;
				}
				
				col = null;
			}
			
			return functionReturnValue;
		}
		
		private double Uniform_dbl(double Min, double Max, double RandVal = -1)
		{
			double dblSample = 0;
			
			if (RandVal >= 0) {
				dblSample = RandVal;
			} else {
				dblSample = Rand.Rnd();
			}
			
			// With Min 2, Max 6 and RandVal 0.25, the result is 3.
			return dblSample * (Max - Min) + Min;
		}
		
		private double Normal_dbl(double Mean, double Stdev, double RandVal = -1)
		{
			double p = 0;
			double z = 0;
			
			if (RandVal >= 0) {
				p = RandVal;
			} else {
				p = Rand.Rnd();
			}
			// NormsInv turns p into a standard z score. With mean 10, standard deviation 2 and p
			// 0.975, z is about 1.96, giving about 13.92.
			QUAVEZAMath.NormsInv(p, ref z);
			z = z * Stdev + Mean;
			
			return z;
		}
		
		private double Exponential_dbl(double Lambda, double RandVal = -1)
		{
			double p = 0;
			
			//-ln(1-p)/l
			if (RandVal >= 0) {
				p = RandVal;
			} else {
				p = Rand.Rnd();
			}
			// The result is -ln(1 - p) / Lambda. With Lambda 2 and p 0.5, this gives about 0.347.
			return (-1 * Math.Log(1 - p) / Lambda);
		}
		
		private double Triangular_dbl(double Min, double Max, double Mode, double RandVal = -1)
		{
			double v = 0;
			double p = 0;
			
			p = 0;
			
			double x = 0;
			double m = 0;
			double n = 0;
			double mNORM = 0;
			
			/*
			 If a = Min, b = Mode, c = Max, and F = (b - a)/ (c - a)

			If U < F then X = a + (U(c - a)(b - a))^0.5
			If U >= F then X = c - ((1 - U)(c - a)(c - b))^0.5 
			*/
			
			m = Min;
			n = Max;
			x = Mode;
			// This is the share of the range that lies below the mode. With Min 0, Max 10 and Mode
			// 5 it is 0.5, so p 0.25 gives sqrt(12.5), about 3.54, and p 0.75 gives about 6.46.
			mNORM = (x - m) / (n - m);
			
			if (RandVal >= 0) {
				p = RandVal;
			} else {
				p = Rand.Rnd();
			}
			if (p < mNORM) {
				v = m + Math.Pow(p * (n - m) * (x - m), 0.5);
			} else {
				v = n - Math.Pow((1 - p) * (n - m) * (n - x), 0.5);
			}
			return v;
		}
		
		//stuff put in to support part % stuff
		
		
		public string ListVaryDefault {
			get { return m_sListVaryDefault; }
			set
			{
				//~~> MS specific
				if (NVU != null) {
					if (NVU.Name.LikeInsensitive("path demand [%]") && Strings.LCase(value) == Strings.LCase("1")) {
						MOD_Test.DebugO.Assert(false);
					}
				}
				m_sListVaryDefault = value;
				// The value is also stored as the "ListDefault" parameter so that GetParameter can
				// read it.
				AddParameter("ListDefault", value);
			}
		}
		#region  IDisposable Support 
		protected virtual void Dispose(bool disposing)
		{
			if (this._disposed) {
				return;
			}
			
			if (disposing) {
				Class_Terminate();
			}
		_disposed = true;
		}
		#endregion
		private void Class_Initialize()
		{
			Parameters = new Collection();
			Parameters.Add(new Collection(), "keys");
		}
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		private void Class_Terminate()
		{
		}
	}
	
}
