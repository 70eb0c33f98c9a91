/*
 * Holds the calculation state of one map (names with their NVU instances, rows in Tags, product
 * data, a units graph and the warnings of the current solve) and runs its equation solve.
 * JSONSolveNoVisio is the entry point. It reads NUMCurrSet into Names once and builds the
 * precedent/dependent graph with BuildManagedEquationGraph. It then either runs one
 * ApplyManagedEquations pass, or, when products exist, a mix solve in which MultiProductSolve runs
 * ActiveProductSolve for every included product over several passes. The steps share
 * ActiveProduct, ActiveProductPaths, MultiProductStageNum, Properties keys such as MixStages,
 * no-merge and NoCircCheck, and the CurrSynch warning lists. ShouldStop_bln polls a progress form
 * between steps, and ToKeyedCollection serializes the map into keyed collections.
 */
using System;
using Microsoft.VisualBasic;
using MigrationSupport;

namespace telroRia {

/// <summary>
/// The public Collections are Microsoft.VisualBasic.Collection objects: numeric indexing is
/// 1-based, string keys compare without regard to case, and Add with a key already present throws
/// ArgumentException, which is why most adds below are preceded by an ItemExist_bln check.
/// </summary>
public class clseMap : IDisposable {
	/// <summary>
	/// Three progress channels are raised through the protected On methods: stage text, sub-stage
	/// text and a major caption. Each uses a null-conditional invoke, so raising one with no
	/// subscriber does nothing.
	/// </summary>
	public event evtProgressUpdateEventHandler evtProgressUpdate_Event;
	public delegate void evtProgressUpdateEventHandler(string Stage);
	protected virtual void OnevtProgressUpdate_Event(string Stage) {
		evtProgressUpdate_Event?.Invoke(Stage);
	}
	public event evtProgressUpdateSubEventHandler evtProgressUpdateSub_Event;
	public delegate void evtProgressUpdateSubEventHandler(string Stage);
	protected virtual void OnevtProgressUpdateSub_Event(string Stage) {
		evtProgressUpdateSub_Event?.Invoke(Stage);
	}
	public event evtProgressUpdateMajorEventHandler evtProgressUpdateMajor_Event;
	public delegate void evtProgressUpdateMajorEventHandler(string NewCaption);
	protected virtual void OnevtProgressUpdateMajor_Event(string NewCaption) {
		evtProgressUpdateMajor_Event?.Invoke(NewCaption);
	}

    /// <summary>
    /// Set by Dispose(bool), so Class_Terminate runs at most once however often Dispose is called.
    /// </summary>
    private bool _disposed = false;

	public Collection coActivePage = new Collection();
	public Collection ShapesByLayer = new Collection();
	public Collection ShapeByLayerLayerNames = new Collection();
	public Collection ShapeGUIDsByLayer = new Collection();
	public Collection ShapeGUIDs = new Collection();
	public Collection LayersByShape = new Collection();
	public Collection tellaNorShapeGUIDs = new Collection();
	public Collection NoteVSMShapeGUIDs = new Collection();
	public Collection NoteVSMShapes = new Collection();
	public Collection ShapesInMap = new Collection();
	
	/// <summary>
	/// Late-bound progress window. Only its bCancel flag (read by ShouldStop_bln) and its cmdCancel
	/// button (disabled while mix results are stored) are touched here. Null means no cancellation
	/// is possible.
	/// </summary>
	public dynamic ProgressForm = null;
	
	/// <summary>
	/// Rows of the map. The solve loops and PopulateSimpleGraph walk them, their count scales the
	/// stall limit in Calculate, and JSONSolveNoVisio solves nothing when it is empty.
	/// </summary>
	public Collection Tags = new Collection();
	public Collection IsARowsInUse = new Collection();
	public Collection Charts = new Collection();
	public Collection ChartRows = new Collection();
	/// <summary>
	/// clseName objects keyed by the Lclear_str form of the name, each holding its NVUs.
	/// PopulateNUMDataToNames and NewNVU add entries, and every solve step iterates it.
	/// </summary>
	public Collection Names = new Collection();
    /// <summary>
    /// Once true, JSONSolveNoVisio skips reading NUMCurrSet into Names and reuses the names already
    /// there.
    /// </summary>
    public bool NUMNamesRead = false;
	
	/// <summary>
	/// Class_Initialize seeds this with products, groups and product centers. Products are keyed
	/// collections read for id, main set, merged, is-a-merge and off; groups for id, productids and
	/// optionally product-center.
	/// </summary>
	public Collection ProductData = new Collection();
	/// <summary>
	/// The product being solved. It is set per product in MultiProductSolve and per component in
	/// the wa merge rule, and null otherwise. Code reading ActiveProduct["id"] needs it set.
	/// </summary>
	public Collection ActiveProduct = null;
	/// <summary>
	/// Zero before the mix solve, counts the passes during it, and is -1 while results are being
	/// stored.
	/// </summary>
	public int MultiProductStageNum = 0;
	/// <summary>
	/// ActiveProductPaths is the active product's entry from ProductPaths. PopulateProductsByPath
	/// keys ProductPaths by product id and by group id.
	/// </summary>
	public Collection ActiveProductPaths = new Collection();
	public Collection ProductPaths = new Collection();
	
	public dynamic Page = null;
	public clsUnitGraph UnitsGraph = new clsUnitGraph();
	public Collection UnitsProperCase = new Collection();
	public Collection NamesProperCase = new Collection();
	public bool IsBaseMap = false;
	
	public Collection LeftSideNames = new Collection();
	/// <summary>
	/// NVUs whose Visited flag was set. ResetVisitedFlagsOnNVUs clears the flag on exactly these
	/// and then starts an empty list.
	/// </summary>
	public Collection VisitedNVUs = new Collection();
	
	/// <summary>
	/// TotalNumNVUs is recounted at the start of each mix solve. NumNVUsSolved is zeroed there and
	/// again before each product.
	/// </summary>
	public int TotalNumNVUs = 0;
	public int NumNVUsSolved = 0;
	/// <summary>
	/// When IdentifiedLongChain is true, Calculate starts a fresh LongCalculationChain on every
	/// sweep, and ApplyManagedEquations runs a stalled Calculate once more.
	/// </summary>
	public bool LongSolveChainMode = false;
	public bool IdentifiedLongChain = false;
	public Collection LongCalculationChain = null;
	
	/// <summary>
	/// Keyed settings and results of a solve. Keys read in this class include MixStages, no-merge,
	/// NoCircCheck, prod-start-t, page-name, name, width, height and the solve-* entries copied by
	/// ToKeyedCollection.
	/// </summary>
	public Collection Properties = new Collection();
	public Collection NVUSolveTimes = new Collection();
	public Collection MutedPaths = new Collection();
	
	public bool BlockParseEquationsForUnusedNames = false;
	
	public Collection UnitTestResults = new Collection();
	public Collection NUMCurrSet = new Collection();
	public string ExcelArgSep = "";
	public int ExcelVersNum = 0;
	public Collection ExcelUnitConverters = new Collection();
	
    public Collection QuickMasters = new Collection();
	/// <summary>
	/// When true, Deallocate leaves the quick masters themselves alone and only drops this map's
	/// reference to the collection.
	/// </summary>
	public bool QuickMastersAreCached = false;
	private Collection QuickMastersByName = new Collection();
	public dynamic QuickStencil = null;
	public string NUMVersion = "";
	public Collection MapBoardShapes = new Collection();
	
	/// <summary>
	/// When true, JSONSolveNoVisio keeps the non-critical warnings of earlier runs instead of
	/// clearing them.
	/// </summary>
	public bool NoUpdateVisio = false;
	/// <summary>
	/// When true, a name's NUM fields beyond the alias, and its equation, are read only if the name
	/// is already marked Used.
	/// </summary>
	public bool NoReadUnusedNUMNames = false;
	public bool NoPercentConvert = false;
	
	/// <summary>
	/// Makes BuildManagedEquationGraph stop at the first warning it adds to its Errors list.
	/// </summary>
	public bool SingleWarningMode = false;
	/// <summary>
	/// Warnings gathered during the current solve, split by severity. ToKeyedCollection serializes
	/// all three lists.
	/// </summary>
	public Collection CurrSynchCriticalWarnings = new Collection();
	public Collection CurrSynchNonCriticalWarnings = new Collection();
	public Collection CurrSynchSilentWarnings = new Collection();
	/// <summary>
	/// CircRefPaths maps "TagText.Name" of each circular NVU to the list of [TagText, Name] pairs
	/// on its cycle. CircRefNVUs lists the same keys in the order they were found.
	/// </summary>
	public Collection CircRefPaths = new Collection();
	public Collection CircRefNVUs = new Collection();
	
	/// <summary>
	/// Its count sets how many path numbers an all-paths product center receives in
	/// PopulateProductsByPath.
	/// </summary>
	public Collection PathsFromAutoPath = new Collection();
	public Collection PathAliasFromAutoPath = new Collection();
	public clsSimpleGraph GraphFromAutoPath = null;
	
	/// <summary>
	/// Switches ReadNoEntryData from counting groups in ProductData to scanning rows for product
	/// set centers.
	/// </summary>
	public bool SkipRowData = false;
	public bool LaxParse = false;
	
	public Collection MessagesLog = new Collection();
	
	public Collection DataRowColoumnColorsByName = new Collection();
	public Collection NameRowColumnColorsByName = new Collection();
	public Collection ColumnWidthsByName = new Collection();
	public Collection ColumnHeaderTextOrientationByName = new Collection();

    /// <summary>
    /// When set, the mix solve only runs products whose main set group carries a child-set-center
    /// entry.
    /// </summary>
    public dynamic ParentPage = null;

    public clseMap() {
        Class_Initialize();
    }

    /// <summary>
    /// Runs from the constructor. The three empty keyed entries let later code cast
    /// ProductData["products"] and the others without first checking for the key, since indexing a
    /// Collection by a missing key throws.
    /// </summary>
    private void Class_Initialize() {
	    ExcelArgSep = ",";
		
		ProductData = new Collection();
		eVSMNVUHideShow.AddKeyedProperty(ProductData, new Collection(), "products", true, false);
		eVSMNVUHideShow.AddKeyedProperty(ProductData, new Collection(), "groups", true, false);
		eVSMNVUHideShow.AddKeyedProperty(ProductData, new Collection(), "product centers", true, false);
    }

	/// <summary>
	/// Forwards to Dispose(true) and tells the runtime not to finalize this object.
	/// </summary>
	public void Dispose() {
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing) {
		if (!_disposed) {
			if (disposing) {
				Class_Terminate();
			}
			_disposed = true;
		}
	}

	private void Class_Terminate() {
	}

	/// <summary>
	/// Order matters here. Names and equations are read before FlagIntegerDistributions and the
	/// graph build, the graph is built before any equation is applied, and system variables are
	/// filled before solving. The method returns true on every path, including cancellation and a
	/// circular reference, so problems show up only in the warning lists and CircRefPaths.
	/// </summary>
	public bool JSONSolveNoVisio(bool LoadNUMFromActivePage = true) {
		bool functionReturnValue = true;
		
		eVSMCalc.bSolving = true;
	    // Critical and silent warnings are always reset here, but non-critical ones survive when
	    // NoUpdateVisio is set.
	    if (!NoUpdateVisio)
	    {
		    CurrSynchNonCriticalWarnings = new Collection();
	    }
		
		CurrSynchCriticalWarnings = new Collection();
		CurrSynchSilentWarnings = new Collection();
		
		Collection currNUM = null;
		// The same object as NUMCurrSet, not a copy; everything below reads the NUM through it.
		currNUM = NUMCurrSet;
		
		// Names, equations and units are read only on the first call for this map.
		// FlagIntegerDistributions depends on NumberFormat, which PopulateNUMDataToNames has just
		// set.
		if (!NUMNamesRead) {
			PopulateNUMDataToNames(currNUM);
			NUMNamesRead = true;
			FlagIntegerDistributions();
		}
		
		// This only shows warnings for values containing "xx". Its result is not checked and the
		// solve continues.
		CheckForUnfilledValues();
		
		// Names that carry a ChildNames property hand their parsed and raw equation to each child,
		// so the children are solved with the parent's formula. The children receive references to
		// the same collections.
		foreach (clseName _n in Names) {
			clseName _p = null;
			if (QUAVEZACollections.ItemExist_bln(_n.Properties, "ChildNames")) {
				foreach (object _tempForObj in MigrationSupport.Utils.LateCollection(_n.Properties["ChildNames"])) {
					_p = (clseName) _tempForObj;
					_p.EquationParsed = _n.EquationParsed;
					_p.Equation = _n.Equation;
				}
			}
		}
		
		// Lets the units graph cache connected units while equations are built and solved. It is
		// turned off again at the end of the normal path.
		UnitsGraph.CacheConnnectedUnits = true;
		
		OnevtProgressUpdate_Event("Build Equations");
		BuildManagedEquationGraph(currNUM);
		
		// doagain receives the circular-reference flag from ApplyManagedEquations. When it is set,
		// the method returns before the final progress message.
		bool doagain = false;
		clseNVU CircRefNVU = null;
		
		OnevtProgressUpdate_Event("Solve Equations");
		
		if (ShouldStop_bln()) {
			return functionReturnValue;
		}
		
		// Without rows nothing is solved. If any product exists, the multi-product path is taken;
		// otherwise a single ApplyManagedEquations pass solves the map once.
		if (Tags.Count > 0) {
			FillSystemVars();
			
			if (((Collection) ProductData["products"]).Count > 0) {
				JSONSolveMixNoVisio();
			} else {
				ApplyManagedEquations(ref doagain, ref CircRefNVU);
				if (doagain) {
					return functionReturnValue;
				}
			}
		}
		UnitsGraph.CacheConnnectedUnits = false;
		
		OnevtProgressUpdate_Event("Finished Synch...");
		
		return functionReturnValue;
	}
	
	/// <summary>
	/// Requests two mix stages and runs the per-product solve. It then clears the calculated and
	/// visited flags, refills system variables and solves the map once more with no active product.
	/// It returns false on every path, and its caller ignores the value.
	/// </summary>
	public bool JSONSolveMixNoVisio() {
		eVSMNVUHideShow.AddKeyedProperty(Properties, 2, "MixStages", true, false);
		
		bool mpsresult = MultiProductSolve();
		if (!mpsresult) {
			return false;
		}
		
		ResetCalculatedFlagsOnNVUs();
		ResetVisitedFlagsOnNVUs();
		FillSystemVars();
		
		bool FoundCircRef = false;
		clseNVU CircRefNVU = null;
		
		ApplyManagedEquations(ref FoundCircRef, ref CircRefNVU);
		
		return false;
	}
	
	/// <summary>
	/// Runs every included product through the map MixStages times. The steps are: fill
	/// ProductPaths, select Excel units, run a first ApplyManagedEquations, clear the per-product
	/// lists and merge products. Each pass then solves every included product with
	/// ActiveProductSolve and re-solves the base map between passes. On success it writes the
	/// collected samples into hidden data and restores the input values. It returns false on
	/// cancellation, a circular reference or a failed first solve.
	/// </summary>
	private bool MultiProductSolve()
	{
	    bool success = true;
	    
		//Profiling
		int currTime = 0;
		currTime = Declares_64bit.GetTickCount();
		MultiProductStageNum = 0;
		
		// All three warning lists are cleared again here, so warnings raised by the mix steps,
		// such as merge demand warnings, start from empty.
		CurrSynchNonCriticalWarnings = new Collection();
		CurrSynchCriticalWarnings = new Collection();
		CurrSynchSilentWarnings = new Collection();
		
		// Must run before any product is tested, because the include check below requires a
		// ProductPaths entry for the product id.
		PopulateProductsByPath();
		
		bool bMatrixManager = false;
		clseNVU matrixManagerNVU = null;
		
		OnevtProgressUpdate_Event("Solve Equations");
		
		if (ShouldStop_bln()) {
			success = false;
		} else {
			OnevtProgressUpdateMajor_Event("Multi-Product solve - Initial Solve");
			SetNameExcelUnits();

			//Unwind Named Nodes, and do first pass of calculations
			currTime = Declares_64bit.GetTickCount();
			
			// The first solve unwinds named nodes. A failure here ends the mix solve, except a
			// circular reference, which is reported below.
			if (!ApplyManagedEquations(ref bMatrixManager, ref matrixManagerNVU) && !bMatrixManager) {
				return false;
			} 
			System.Diagnostics.Debug.WriteLine("First Solve - " + (Declares_64bit.GetTickCount() - currTime).ToStr());
			currTime = Declares_64bit.GetTickCount();
			
			// bMatrixManager is the circular-reference flag from the first solve; the shape of the
			// NVU that was found is passed to the warning.
			if (bMatrixManager) {
				QUAVEZAError.ShowWarning("Circular reference found", matrixManagerNVU.Shape);
				success = false;
			} else if (ShouldStop_bln()) {
				success = false;
			} else {
				// Counts every NVU and gives each multi-product calculation NVU empty per-product
				// lists, so values from an earlier mix solve do not carry into this one.
				TotalNumNVUs = 0;
				NumNVUsSolved = 0;
				foreach (clseName cn in Names) {
					foreach (clseNVU nvu in cn.NVUs) {
						TotalNumNVUs++;
						if (nvu.IsMultiProductCalc_bln(false)) {
							nvu.Distribution.ListItems = new Collection();
							nvu.Distribution.ListIndices = new Collection();
							nvu.RandomSamples = new Collection();
						}
					}
				}
				
				OnevtProgressUpdate_Event("Populating merge values");
				
				// MergeProducts sets off flags on merge products and fills their merged values.
				// With no-merge, the component products are solved directly instead.
				if (! QUAVEZACollections.ItemExist_bln(Properties, "no-merge")) {
		        	MergeProducts();
				}
				
				eVSMNVUHideShow.AddKeyedProperty(Properties, true, "SimulationMode", true, false);
				
				// Pass count rule: a missing, zero, negative or above-100 MixStages falls back to
				// 2. For example, 5 gives five passes and 150 gives two.
				int MixStages = 0;
				if (QUAVEZACollections.ItemExist_bln(Properties, "MixStages")) {
					MixStages = Properties["MixStages"].ToInt();
				}
				if (!(MixStages > 0)) {
					MixStages = 2;
				}
				if (MixStages > 100) {
					MixStages = 2;
				}
				
				int procnum = 0;
				bool includeHere = false;
				
				//As we go through each solve, update things that should
				//change between solves due to different products
				for (int i = 1; i <= MixStages; i++)
				{
					MultiProductStageNum++;
				
					OnevtProgressUpdateMajor_Event("Multi-Product solve - pass " + i.ToString() + " of " + MixStages.ToString());
				
					// Products are walked by 1-based index in ProductData order, so every pass
					// solves them in the same order.
					for (procnum = 1; procnum <= ((Collection) ProductData["products"]).Count; procnum++)
					{
						System.Diagnostics.Debug.WriteLine(procnum.ToString());
						ActiveProduct = (Collection) ((Collection) ProductData["products"])[procnum];
				
						// Normally, products merged into another are skipped and merge products
						// are solved; with no-merge the reverse holds. A merge product flagged
						// off, which MergeProducts does when its components have no demand, is
						// then dropped. Example: merged false, is-a-merge true and off true ends
						// with includeHere false.
						includeHere = ! ActiveProduct["merged"].ToBool();
						if (QUAVEZACollections.ItemExist_bln(Properties, "no-merge")) {
							includeHere = ! ActiveProduct["is-a-merge"].ToBool();
						}
				
						if (includeHere && ActiveProduct["is-a-merge"].ToBool()) {
							includeHere = !ActiveProduct["off"].ToBool();
						}
					
						// When this map has a parent page, only products whose main set has a
						// "child-set-center" are solved. A blank main set is left to the check below.
						if (ParentPage != null && ActiveProduct["main set"].ToStr() != "") {
							if (!QUAVEZACollections.ItemExist_bln((Collection) ((Collection) ProductData["groups"])[ActiveProduct["main set"].ToStr()], "child-set-center")) {
								includeHere = false;
							}
						}
						
						// A product must also have paths from PopulateProductsByPath and a
						// non-blank main set to be solved.
						includeHere = includeHere && QUAVEZACollections.ItemExist_bln(ProductPaths, (string) ActiveProduct["id"]);
						includeHere = includeHere && ActiveProduct["main set"].ToStr() != "";
								
						if (includeHere)
						{
						    //Profiling
							currTime = Declares_64bit.GetTickCount();
							
							// The prod-start-t key also enables the in-sweep counting inside
							// Calculate, which tests for this key.
							eVSMNVUHideShow.AddKeyedProperty(Properties, Declares_64bit.GetTickCount(), "prod-start-t", true, false);
							ActiveProductPaths = (Collection) ProductPaths[ActiveProduct["id"]];
							// The per-product solve counter restarts for each product.
							NumNVUsSolved = 0;
							
							// Solves this product with its own input values and records its
							// outputs. A cancel seen right afterwards ends both the product loop
							// and the pass loop.
							ActiveProductSolve();
							if (ShouldStop_bln())
							{
								success = false;
								break;
							}
							
							System.Diagnostics.Debug.WriteLine("SolveP " + ActiveProduct["id"].ToStr() + " - " + (Declares_64bit.GetTickCount() - currTime).ToStr());
						}
					}
					// A cancel inside the product loop only broke out of that loop; this check
					// ends the pass loop too.
					if (!success) {
						break;
					}
				    // No product is active while the base map is re-solved between passes.
				    ActiveProduct = null;
					
					// After every pass except the last, calculated flags are cleared and the base
					// map is solved again. The result and circular-reference flag of that solve
					// are not inspected here.
					if (MixStages > i) {
						ResetCalculatedFlagsOnNVUs();

						//Profiling
						currTime = Declares_64bit.GetTickCount();
						
						//Unwind Named Nodes, and do final pass
						ApplyManagedEquations(ref bMatrixManager, ref matrixManagerNVU);

						//Profiling
						System.Diagnostics.Debug.WriteLine("Final solve - " + (Declares_64bit.GetTickCount() - currTime).ToStr());
					}
				}
				
				if (success) {
					// The value -1 marks the storing phase for any code that reads
					// MultiProductStageNum.
					MultiProductStageNum = -1;
					
					string bigString = "";
					
					OnevtProgressUpdateMajor_Event("Multi-Product solve - Storing product data");
					
					// No cancel checks follow from here on, so the cancel button is disabled while
					// results are stored.
					if (ProgressForm != null) {
						ProgressForm.cmdCancel.Enabled = false;
					}
					
					OnevtProgressUpdate_Event("Put Results to tellaNor");
					
					// Each NVU's samples are joined with semicolons. Slot 0 of sampleArr is never
					// filled, and string.Join writes a null element as empty text, so the result
					// starts with a separator: two samples give ";a;b", each formatted with the
					// 0.000 pattern.
					foreach (clseName cn in Names) {
						foreach (clseNVU nvu in cn.NVUs) {
							string[] sampleArr = null;
							
							if (nvu.RandomSamples.Count > 0) {
								sampleArr = new string[nvu.RandomSamples.Count + 1];
								int j = 0;
								j = 1;
								foreach (object dbSample in nvu.RandomSamples) {
									sampleArr[j] = MigrationSupport.Utils.Format(dbSample, "0.000"); 
									j++;
								}
								bigString = string.Join(";", sampleArr);
							} else {
								bigString = "";
							}
							
							// Only hidden NVUs with no output shape, no distribution and no shape,
							// and that do have a HiddenDataCol, store the string as SimData. Their
							// parent row is then marked for a hidden-data update.
							if (nvu.RandomSampleOutputShape == null && nvu.Distribution == null && nvu.Shape == null) {
								if (nvu.IsHidden) {
									if (nvu.HiddenDataCol != null) {
										eVSMNVUHideShow.AddKeyedProperty(nvu.HiddenDataCol, bigString, "SimData", true, false);
										nvu.Parent.NeedUpdateHiddenData = true;
									}
								}
							}
							
							// Restores the user value that SampleNVUs replaced with product values
							// during the passes.
							nvu.Value = nvu.OrigValue;
						}
					}
					
					OnevtProgressUpdate_Event("Multi Product Solve Complete");
					
					// ActiveProductSolve switched off the rows a product does not pass through;
					// all rows are switched back on here.
					foreach (clseTag tag in Tags) {
						tag.Off = false;
					}
					
					OnevtProgressUpdateMajor_Event("tellaNor Synch");
				}
			}
		}
		
		// Per-product state is cleared so a later plain solve sees no active product.
		System.Diagnostics.Debug.WriteLine("Mix Solve - " + (Declares_64bit.GetTickCount() - currTime).ToStr());
		ActiveProduct = null;
		ActiveProductPaths = new Collection();
	    return success;
	}

	/// <summary>
	/// Creates a hidden temporary NVU for Name on row ForRow and returns it through Result. The NVU
	/// starts calculated, with CalculatedValue parsed from Value, so Calculate leaves it alone
	/// until the flags are reset. The name entry is created if missing, keyed by Lclear_str, and
	/// marked Used. Returns false on every path.
	/// </summary>
	public bool NewNVU(string Name, string Value, string Unit, string DUnit, clseTag ForRow, ref clseNVU Result, string guid = "")
	{
		clseName n = null;
		Result = new clseNVU {
			Name = Name,
			Value = Value,
			OrigValue = Value,
			CalculatedValue = eVSMCalc.UserStrValue(Value),
			Calculated = true,
			Unit = Unit,
			DUnit = DUnit
		};
		// A blank guid is replaced by a fresh one from QUAVEZAWindowUtils.guid.
		if (guid == "")
			guid = QUAVEZAWindowUtils.guid();

		Result.guid = guid;

		if (!QUAVEZACollections.ItemExist_bln(Names, QUAVEZAText.Lclear_str(Name))) {
			Names.Add(new clseName(), QUAVEZAText.Lclear_str(Name));

			n = (clseName)Names[QUAVEZAText.Lclear_str(Name)];

			n.Parent = this;
			n.Name = Name;
			n.NameProper = Name;
		} else {
		    n = (clseName)Names[QUAVEZAText.Lclear_str(Name)];
		}

		Result.IsTempVar = true;
		Result.IsHidden = true;

		n.Used = true;
		
		// NVUs are keyed by guid here, so passing a guid already present on this name makes
		// Collection.Add throw ArgumentException.
		n.NVUs.Add(Result, Result.guid);
		Result.NameObj = n;

		Result.Parent = ForRow;

		// The row lists the NVU under its name only if it has none under that name yet. Otherwise
		// the NVU is linked to the row through Parent but not listed in its Data.
		if (ForRow != null) {
			 if (!QUAVEZACollections.ItemExist_bln(ForRow.Data, Name)) {
			 	ForRow.Data.Add(Result, Result.Name);
			 }
		}
		n = null;
		return false;
	}

	/// <summary>
	/// Fills ProductPaths from the product groups. For each group with a product-center row, every
	/// product of the group and the group itself get that center's paths, or, for an all-paths
	/// center, the numbers 1 to PathsFromAutoPath.Count. Groups without products get an empty path
	/// list. Returns false on every path.
	/// </summary>
	public bool PopulateProductsByPath()
	{
		if (((Collection) ProductData["products"]).Count > 0)
		{
			Collection allpaths = null;
			Collection p = null;
			Collection psetcenterprop = null;
			object k = null;
			
			foreach (object _tempForObj in (Collection) ProductData["groups"])
			{
				psetcenterprop = (Collection)_tempForObj;
				
				if (QUAVEZACollections.ItemExist_bln(psetcenterprop, "product-center")) {
					
					foreach (object _tempForObj2 in (Collection) psetcenterprop["productids"])
					{
						k = _tempForObj2;
						p = (Collection) ((Collection) ProductData["products"])[k];

						clseTag clseTagProduct = (clseTag)psetcenterprop["product-center"];
			
						//"all paths"
						if (clseTagProduct.IsAllPaths)
						{
							// Built once and shared by every all-paths entry. With three auto
							// paths it holds the values 1, 2 and 3 keyed "1", "2" and "3".
							if (allpaths == null)
							{
								allpaths = new Collection();
								for (int i = 1; i <= PathsFromAutoPath.Count; i++)
								{
									allpaths.Add(i, i.ToStr());
								}
							}
							QUAVEZACollections.AddItemToCollection(ProductPaths, allpaths, p["id"].ToStr());
							QUAVEZACollections.AddItemToCollection(ProductPaths, allpaths, psetcenterprop["id"].ToStr());
						}
						else
						{
							// Paths are given by products.
							QUAVEZACollections.AddItemToCollection(ProductPaths, clseTagProduct.Paths, p["id"].ToStr());
							QUAVEZACollections.AddItemToCollection(ProductPaths, clseTagProduct.Paths, psetcenterprop["id"].ToStr());
						}
					}
				}
			
				// Gives groups without products an entry too, so ProductPaths can be looked up by
				// their id.
				if (((Collection) psetcenterprop["productids"]).Count == 0) {
					QUAVEZACollections.AddItemToCollection(ProductPaths, new Collection(), psetcenterprop["id"].ToStr());
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Copies the NUM held in NUMObj into this map in three phases: variables into Names, equation
	/// strings parsed into EquationParsed, and unit ids into UnitsProperCase. A parse failure adds
	/// a critical warning and returns at once, leaving the remaining equations and all units
	/// unread. Returns false on every path.
	/// </summary>
	public bool PopulateNUMDataToNames(Collection NUMObj) {
		Collection NUMN = null;
		clseName n = null;
		string currNMID = "";
		
		//Name
		QUAVEZACustomProperty.SetCallPhase("Reading variables to map", true);
		
		foreach (object _tempForObj in (Collection)NUMObj["NUMNameCol"])
		{
			NUMN = (Collection) _tempForObj;
			currNMID = QUAVEZAText.Lclear_str(NUMN["NUMNID"].ToStr());
			
			QUAVEZACustomProperty.SetCallPhase("Reading variable " + currNMID + " to map");
			
			// A name may already exist under the cleaned key or under the raw NUMNID. A new one
			// starts unused and is keyed by the cleaned form.
			if (QUAVEZACollections.ItemExist_bln(Names, currNMID)) {
			    n = (clseName) Names[currNMID];
			} else if (QUAVEZACollections.ItemExist_bln(Names, (string) NUMN["NUMNID"])) {
			    n = (clseName) Names[NUMN["NUMNID"]];
			} else {
			    n = new clseName();
			    n.Used = false;
			    n.Name = NUMN["NUMNID"].ToStr();
			    n.NameProper = NUMN["NUMNID"].ToStr();

			    Names.Add(n, currNMID);
	    	    n.Parent = this;
			}
			
			// The alias is copied for every name; the remaining fields are skipped for unused
			// names when NoReadUnusedNUMNames is set.
			n.Alias = NUMN["NUMNAlias"].ToStr();
			
			if (n.Used || !NoReadUnusedNUMNames) {
				n.DefaultUnit = NUMN["NUMNUnit"].ToStr();
				n.DefaultDUnit = NUMN["NUMNDUnit"].ToStr();
				
				n.guid = NUMN["NUMNUUniversalID"].ToStr();
				
				n.NumberFormat = NUMN["NUMNNumFormat"].ToStr();
				
				QUAVEZACollections.AddItemToCollection(NamesProperCase, NUMN["NUMNID"], currNMID);
				
				object nameparamkey = null;
				// Every key listed under "keys" in the NUM record is copied into NUMParameters
				// together with its value.
				foreach (object _tempForObj2 in (Collection) NUMN["keys"])
				{
					nameparamkey = _tempForObj2;
					eVSMNVUHideShow.AddKeyedProperty(n.NUMParameters, NUMN[nameparamkey], nameparamkey.ToStr(), true, false);
				}
			}
		}
		
		QUAVEZACustomProperty.SetCallPhase("Reading equations to map", true);

		Collection currNUMEqn = null;
		Collection eqnElement = null;
		string tempstr = "";
		
		foreach (object _tempForObj3 in (Collection) NUMObj["NUMEqnCol"])
		{
			currNUMEqn = (Collection) _tempForObj3;
			string name = "";
			name = currNUMEqn["NUMEName"].ToStr();
			
			QUAVEZACustomProperty.SetCallPhase("Reading eqn " + name + " to map", true);
			
			// Equations are looked up by the raw NUMEName, not by the Lclear_str key used for
			// variables above.
			if (QUAVEZACollections.ItemExist_bln(Names, name)) {
				n = (clseName) Names[name];
				
				if (n.Used || !NoReadUnusedNUMNames) {
					n.Equation = currNUMEqn;
					n.EquationStr = currNUMEqn["NUMERHS"].ToStr();
					eqnElement = new Collection();
					string errorTemp_str = "";

					// For the ".RUnq(" form, the text between its opening parenthesis and the next
					// closing one becomes GenerativeEquationPattern, and the equation string is
					// left unchanged. Trace with "x.RUnq(ab)": InStr gives 2, so R_pos is 7 (the
					// opening parenthesis), R_pos2 is 10, and Mid(8, 2) yields "ab".
					if (n.EquationStr.LikeInsensitive("*.RUnq*"))
					{
						string equationStr = n.EquationStr;
						int R_pos = 0;
						int R_pos2 = 0;
						R_pos = equationStr.InStr(".RUnq(", 1, StringComparison.CurrentCultureIgnoreCase) + 5;
						R_pos2 = equationStr.InStr(")", R_pos, StringComparison.CurrentCultureIgnoreCase);
						string pattern = "";
						pattern = equationStr.Mid(R_pos + 1, R_pos2 - R_pos - 1);
						
						eVSMNVUHideShow.AddKeyedProperty(n.Properties, pattern, "GenerativeEquationPattern", true, false);
						eVSMNVUHideShow.AddKeyedProperty(n.Properties, true, "IsGenerative", true, false);
					} else if (n.EquationStr.LikeInsensitive("*RUNQ(*")) {
						//strip the runq statements
						int runq_pos = 0;
						int close_runq_pos = 0;
						// Bare runq( calls are unwrapped, keeping their argument. Each round finds
						// the matching closing parenthesis, removes it, removes the runq( text,
						// and searches again until none remain.
						tempstr = n.EquationStr;
						runq_pos = tempstr.InStr("runq(", 1, StringComparison.CurrentCultureIgnoreCase);
						while (runq_pos > 0) {
							close_runq_pos = Bill.FindCloseParen_lng(tempstr, runq_pos + 5, ")", "(");
							// A failed parenthesis search aborts the whole read.
							if (!Bill.g_bRunOK) {
								return false;
							}
				
							// The later closing parenthesis is removed first, so runq_pos still
							// points at the same text for the second removal.
							QUAVEZAText.RemoveBlockOfText(ref tempstr, close_runq_pos, close_runq_pos);
							QUAVEZAText.RemoveBlockOfText(ref tempstr, runq_pos, runq_pos + 4);
				
							runq_pos = tempstr.InStr("runq(", 1, StringComparison.CurrentCultureIgnoreCase);
							n.EquationStr = tempstr;
						}
						eVSMNVUHideShow.AddKeyedProperty(n.Properties, true, "IsGenerative", true, false);
					} else {
						eVSMNVUHideShow.AddKeyedProperty(n.Properties, false, "IsGenerative", true, false);
					}
					
					// RSUM( anywhere in the equation marks the name as having generative
					// precedents.
					if (n.EquationStr.LikeInsensitive("*RSUM(*"))
					{
						eVSMNVUHideShow.AddKeyedProperty(n.Properties, true, "HasGenerativePrecedents", true, false);
					}
					else {
						eVSMNVUHideShow.AddKeyedProperty(n.Properties, false, "HasGenerativePrecedents", true, false);
					}
					
					// The parser receives EquationStr by ref, after any runq stripping. On failure
					// the whole read stops here.
					if (!Bill.bParseStringToCol(ref n.EquationStr, ref errorTemp_str, eqnElement, NUMObj, true, n.Name)) {
						CurrSynchCriticalWarnings.Add(QUAVEZAError.NewWarningObj_wrn(errorTemp_str, 0, "clseMap", "PopulateNUMDataToNames"));
						return false;
					}
					n.EquationParsed = eqnElement;
				}
			}
		}
		
		QUAVEZACustomProperty.SetCallPhase("Reading units to map", true);
		
		Collection u = null;
		// Each unit id is stored keyed by itself.
		foreach (object _tempForObj5 in (Collection)NUMObj["NUMUnitCol"])
		{
			u = (Collection) _tempForObj5;
			QUAVEZACollections.AddItemToCollection(UnitsProperCase, u["NUMUID"], u["NUMUID"].ToStr());
		}
		
		eqnElement = null;
		NUMN = null;
		u = null;
		n = null;
		currNUMEqn = null;
		return false;
	}

	/// <summary>
	/// Marks the distributions of a name's NVUs as integer when its NumberFormat is "0". A pattern
	/// without wildcards matches only that text, so "0.0" is not flagged. Returns false.
	/// </summary>
	public bool FlagIntegerDistributions() {
		clseName n = null;
		clseNVU nvu = null;
		foreach (clseName _tempForObj in Names) {
			n = _tempForObj;
			if (n.NumberFormat.LikeInsensitive("0")) {
				foreach (clseNVU _tempForObj2 in n.NVUs) {
					nvu = _tempForObj2;
					if (nvu.Distribution != null) {
						nvu.Distribution.IsInteger = true;
					}
				}
			}
		}
		
		nvu = null;
		n = null;
		return false;
	}

	/// <summary>
	/// Links names and NVUs into a dependency graph. First, for each equation switched ON whose
	/// name exists (and is used, when BlockParseEquationsForUnusedNames is set), every FUNCTION
	/// element with a VARIABLE makes the referenced names precedents and the equation's name their
	/// dependent. Then, only when PageScope supplies maps, data targets are matched to source rows
	/// and NVUs across those maps. Returns false when Strict, SingleWarningMode or a
	/// self-referencing data shape stops it, and true otherwise.
	/// </summary>
	public bool BuildManagedEquationGraph(Collection NUMObj, bool Strict = false, Collection Errors = null, Collection PageScope = null) {
	    // Hierarchy links for the scope are built before anything is matched across pages.
	    if (PageScope != null) {
	        eVSMHierarchy.BuildVirtualSourceTargetLinksForHierarchy(this, PageScope);
	    }

		Collection NUMEqnCol = null;
		NUMEqnCol = (Collection)NUMObj["NUMEqnCol"];
		Collection Equ = null;
		string NUMEqnName = "";
		string NUMEqnNameLower = "";
		string NUMEqnRHS = "";
		clseName n = null;
		Collection equationParsed = null;
		Collection VARelem = null;
		clseName tn = null;
		Collection modelnames = null;
		clseName currname = null;
		clseName sourcename = null;
		clseTag cr = null;//core row
		Collection cellSrcConn = null;
		clseNVU currNV = null;
		clseTag currRow = null;
		Collection currTagCol = null;
		Collection cellSrcRow = null;
		clseNVU currNVU2 = null;
		Collection dataTgtEntry = null;
		Collection dstnmGroup = null;
		clseNVU currNVU = null;
		Collection dstnm = null;
		string errors = "";

		foreach (Collection _tempForObj in NUMEqnCol) {
		    Equ = _tempForObj;

		    // Only equations switched ON, compared without regard to case, take part.
		    if (Equ["NUMEOnOff"].ToStr().LCase() == "ON".LCase()) {
		        NUMEqnName = Equ["NUMEName"].ToStr();
			    NUMEqnNameLower = QUAVEZAText.Lclear_str(NUMEqnName);

				QUAVEZACustomProperty.SetCallPhase("reading eqn " + NUMEqnNameLower);

		        NUMEqnRHS = Equ["NUMERHS"].ToStr();

		        if (QUAVEZACollections.ItemExist_bln(Names, NUMEqnNameLower)) {
		            n = (clseName)Names[NUMEqnNameLower];

					if (!BlockParseEquationsForUnusedNames || n.Used) {
					    string has_no_relevance_err_str = "";
						equationParsed = n.EquationParsed;

						// A name without a parsed equation is parsed here from the RHS, and any
						// parse error message is discarded.
						if (equationParsed == null) {
						    equationParsed = new Collection();
						    Bill.bParseStringToCol(ref NUMEqnRHS, ref has_no_relevance_err_str, equationParsed, NUMObj, true, "");
						}

						foreach (Collection _tempForObj2 in equationParsed) {
							VARelem = _tempForObj2;

							if (VARelem["TYPE"].ToStr().LCase() == "FUNCTION".LCase() && QUAVEZACollections.ItemExist_bln(VARelem, "VARIABLE")) {
								modelnames = new Collection();

								// A VARIABLE containing * or # is treated as a pattern and matched
								// against every name; otherwise only an exact key lookup is done.
								if (VARelem["VARIABLE"].ToStr().LikeInsensitive("*[*#]*")) {
									foreach (clseName name in Names) {
										currname = name;
										if (currname.Name.LikeInsensitive(VARelem["VARIABLE"].ToStr())) {
											modelnames.Add(currname.Name);
										}
									}
								} else {
								    if (QUAVEZACollections.ItemExist_bln(Names, VARelem["VARIABLE"])) {
								        modelnames.Add(VARelem["VARIABLE"]);
								    }
								}

								if (modelnames.Count > 0) {		
									foreach (object modelname in modelnames) {
										tn = (clseName)Names[modelname];
										// Both directions are checked first, because adding a
										// duplicate key to a Collection throws.
										if (!QUAVEZACollections.ItemExist_bln(n.Precedents, tn.Name)) {
											n.Precedents.Add(tn, tn.Name);
										}
										if (!QUAVEZACollections.ItemExist_bln(tn.Dependents, n.Name)) {
											tn.Dependents.Add(n, n.Name);
										}

										string currUnit = "";
										string currDUnit = "";

										// Only the denominator unit is compared. A term whose
										// DUnit is none against a name whose default DUnit is not
										// none, or the reverse, is a mismatch. For example, a term
										// in min/none against a name in min/hr is reported.
										if (QUAVEZACollections.ItemExist_bln(VARelem, "UNIT")) {
											currUnit = VARelem["UNIT"].ToStr();
											currDUnit = VARelem["DUNIT"].ToStr();
											if ((currDUnit.LCase() == "none" && tn.DefaultDUnit.LCase() != "none") || (currDUnit.LCase() != "none" && tn.DefaultDUnit.LCase() == "none")) {
												// With Strict the warning is shown and the build
												// aborts; otherwise it is only recorded when an
												// Errors list is passed.
												if (Strict) {
													QUAVEZAError.ShowWarningNoShape(
														"Term '" + tn.Name + 
														"' in equation '" + NUMEqnNameLower + 
														"' has mismatching fractional units. Term Unit: " +
														currUnit + "/" + currDUnit + "; Name Unit:" + 
														tn.DefaultUnit + "/" + tn.DefaultDUnit,
														"clseMap", "BuildManagedEquationGraph");
										            return false;
									            }
								            	if (Errors != null) {
							    	                Errors.Add(QUAVEZAError.NewWarningObj_wrn( 
							    	                "Term '" + tn.Name + 
							    	                "' in equation '" + NUMEqnNameLower + 
							    	                "' has mismatching fractional units. Term Unit: " +
							    	                currUnit + "/" + currDUnit + "; Name Unit:" + 
							    	                tn.DefaultUnit + "/" + tn.DefaultDUnit,
							    	                0, "clseMap", "BuildManagedEquationGraph", tn));
							    	                if (SingleWarningMode) {
							    	                	return false;
							    	                }
								            	}
									        }
									    }
									}
								}
								else {
									//make sure its not a value like 1 or min
									if (!QUAVEZACollections.ItemExist_bln(eVSMCalc.SystemNames(), VARelem["VARIABLE"])) {
										// Reported the same way as unit mismatches: shown and
										// aborted under Strict, otherwise added to Errors, against
										// the equation's own name.
										if (Strict) {
											QUAVEZAError.ShowWarningNoShape(
											"Term '" + 
												VARelem["VARIABLE"].ToStr() +
												"' is used in equation '" + NUMEqnNameLower + "'" +
												" but does not exist in the NUM.",
												"clseMap", "BuildManagedEquationGraph");
								            return false;
								        }
										if (Errors != null) {
											Errors.Add(QUAVEZAError.NewWarningObj_wrn("Term '" +
											VARelem["VARIABLE"].ToStr() +
											"' is used in equation '" + NUMEqnNameLower + "'" +
											" but does not exist in the NUM.",
											0, "clseMap", "BuildManagedEquationGraph", n));
		                    	            if (SingleWarningMode) {
		                    	            	return false;
		                    	            }		                		
				                		}
								    }
								}
							}
						}
					}
				}
		    }
		}

		// Row-level data targets. For each target id, GetCenterDataSources gathers the source rows
		// in scope. Each NVU of this row that has no NVU-level targets is then wired to the
		// same-named NVU on each of those rows.
		foreach (clseTag _tempForObj4 in Tags) {
			cr = _tempForObj4;
			// Data targets are resolved against the pages in PageScope, so without one there is
			// nothing to link, as for the NVUs below.
			if (cr.DataTargets.Count > 0 && PageScope != null) {
				cellSrcConn = new Collection();
				GetCenterDataSources(cellSrcConn, PageScope, cr.DataTargets);		
				foreach (clseNVU cv in cr.Data) {
					currNV = cv;
					if (currNV.DataTargets.Count == 0) {
						int qu = 0;
						qu = 0;
						// cellSrcConn holds one entry per DataTargets item, in the same order, so
						// the running index qu picks the matching target description.
						foreach (Collection _tempForObj5 in cellSrcConn) {
							currTagCol = _tempForObj5;
							qu++;
							cellSrcRow = (Collection) cr.DataTargets[qu];
							foreach (clseTag _tempForObj6 in currTagCol) {
								currRow = _tempForObj6;
								if (QUAVEZACollections.ItemExist_bln(currRow.Data, currNV.Name)) {
									currNVU2 = (clseNVU)currRow.Data[currNV.Name];
									
									// The source NVU records this NVU under the key "<target
									// id>_<guid>". This NVU gets a target entry with that ID plus
									// the target's PathBased and TargetAggregateFunc values.
									currNVU2.DataSources.Add(currNV.guid, cellSrcRow["id"].ToStr() + "_" + currNV.guid);
									dataTgtEntry = new Collection();
									dataTgtEntry.Add(new Collection(), "Keys");
									eVSMNVUHideShow.AddKeyedProperty(dataTgtEntry, cellSrcRow["id"].ToStr() + "_" + currNV.guid, "ID", true, false);
									eVSMNVUHideShow.AddKeyedProperty(dataTgtEntry, cellSrcRow["PathBased"], "PathBased", true, false);
									eVSMNVUHideShow.AddKeyedProperty(dataTgtEntry, cellSrcRow["TargetAggregateFunc"], "TargetAggregateFunc", true, false);
									currNV.DataTargets.Add(dataTgtEntry);
								}
							}
						}
					}
				}
			}
		}
		// NVU-level targets. GetDataSources groups, per target id, the NVUs in scope that list
		// that id as a data source. Those groups become the NVU's DataTargetSourceNVUs when any
		// were found.
		if (PageScope != null) {
			foreach (clseName _tempForObj7 in Names) {
				sourcename = _tempForObj7;
				foreach (clseNVU _tempForObj8 in sourcename.NVUs) {
					currNVU = _tempForObj8;
					
					if (currNVU.DataTargets.Count > 0) {
						dstnmGroup = new Collection();
						GetDataSources(dstnmGroup, PageScope, currNVU.DataTargets);
						if (dstnmGroup.Count > 0) {
							currNVU.DataTargetSourceNVUs = dstnmGroup;
						}
				
						foreach (Collection _tempForObj9 in dstnmGroup) {
							dstnm = _tempForObj9;
							foreach (clseNVU _tempForObj10 in dstnm) {
								currNVU2 = _tempForObj10;
								// An NVU found among its own sources is an error. The message
								// names the last of its target IDs that is also among its data
								// sources, and the build stops.
								if (currNVU2.Equals(currNVU)) {
									foreach (dynamic dataTarget in currNVU.DataTargets) {
										if (QUAVEZACollections.ItemExist_bln(currNVU.DataSources, (object)dataTarget.Item("ID"))) {
											errors = ((object)dataTarget.Item("ID")).ToStr(); 
										}
									}
									
								    CurrSynchCriticalWarnings.Add(QUAVEZAError.NewWarningObj_wrn("Data shape has a data source and target with the same ID: " + "\r\r" + errors + "\r\r" + "Remove either the source or target shape and run the tellaNor Calculator again", 0, "clseMap", "BuildManagedEquationGraph", currNVU.Shape));

									return false;
								} else {
									// Graph links are made only to source NVUs whose row belongs
									// to this map. Sources on other maps stay in the groups but
									// are not linked.
									if (currNVU2.Parent.Parent.Equals(this)) {
									    if (!QUAVEZACollections.ItemExist_bln(currNVU2.Dependents, currNVU.guid)) {
									      currNVU2.Dependents.Add(currNVU, currNVU.guid);
									    }
									    if (!QUAVEZACollections.ItemExist_bln(currNVU.Precedents, currNVU2.guid)) {
									      currNVU.Precedents.Add(currNVU2, currNVU2.guid);
										}
									}
								}
							}
						}
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Fills SourceCenters with one collection per data source id, keyed by that id and in the
	/// order of DataSourceIDs. Each holds the rows in Maps whose DataSources list the id, keyed
	/// "PageName!TagText". A repeated id in DataSourceIDs makes Add throw. Returns false on every
	/// path.
	/// </summary>
	private bool GetCenterDataSources(Collection SourceCenters, Collection Maps, Collection DataSourceIDs) {
		Collection sourceID = null;
		clseMap map = null;
		clseTag tag = null;
		Collection centers = null;

		foreach (Collection _tempForObj in DataSourceIDs) {
			sourceID = _tempForObj;
			SourceCenters.Add(new Collection(), sourceID["id"].ToStr());
		}

		foreach (clseMap _tempForObj2 in Maps) {
			map = _tempForObj2;
			foreach (clseTag _tempForObj3 in map.Tags) {
				tag = _tempForObj3;
				foreach (Collection _tempForObj4 in DataSourceIDs) {
					sourceID = _tempForObj4;
					centers = (Collection)SourceCenters[sourceID["id"]];
					if (QUAVEZACollections.ItemExist_bln(tag.DataSources, sourceID["id"])) {
						// Rows are keyed by page name and tag text, so a map with a matching row
						// must have its Page set.
						centers.Add(tag, ((object)map.Page.Name).ToStr() + "!" + tag.TagText);
					}
				}
			}
		}

		centers = null;
		tag = null;
		map = null;
		sourceID = null;
		return false;
	}

	/// <summary>
	/// Fills SourceNVUs with one group per data source id that found a match, keyed by that id.
	/// Each group holds the NVUs in Maps whose DataSources match the id, keyed by guid. Ids
	/// containing * or # are compared as patterns against each data source entry; other ids use a
	/// key lookup. An NVU on another map whose own name matches the id is left out. Returns false
	/// on every path.
	/// </summary>
	private bool GetDataSources(Collection SourceNVUs, Collection Maps, Collection DataSourceIDs) {
		clseName name = null;
		clseMap map = null;
		clseNVU nvu = null;
		Collection sourceID = null;
		Collection sourceGroup = null;

		foreach (clseMap _tempForObj in Maps) {
			map = _tempForObj;
			foreach (clseName _tempForObj2 in map.Names) {
				name = _tempForObj2;
				foreach (clseNVU _tempForObj3 in name.NVUs) {
					nvu = _tempForObj3;
					bool found = false;
					found = false;
					foreach (Collection _tempForObj4 in DataSourceIDs) {
						sourceID = _tempForObj4;
						found = false;
						if (sourceID["id"].ToStr().InStr("*", 1, StringComparison.CurrentCultureIgnoreCase) > 0 || sourceID["id"].ToStr().InStr("#", 1, StringComparison.CurrentCultureIgnoreCase) > 0) {
							foreach (object dataSource in nvu.DataSources) {
								if (dataSource.ToStr().Like(sourceID["id"].ToStr())) {
									found = true;
									break;
								}
							}
						} else if (QUAVEZACollections.ItemExist_bln(nvu.DataSources, sourceID["id"])) {
							found = true;
						}

						if (found) {
							if (nvu.Name.LikeInsensitive(sourceID["id"].ToStr()) && !map.Equals(this)) {
								found = false;
							}
							if (found) {
								if (QUAVEZACollections.ItemExist_bln(SourceNVUs, sourceID["id"])) {
									sourceGroup = (Collection)SourceNVUs[sourceID["id"]];
								} else {
									sourceGroup = new Collection();
									SourceNVUs.Add(sourceGroup, sourceID["id"].ToStr());
								}
								if (!QUAVEZACollections.ItemExist_bln(sourceGroup, nvu.guid)) {
									sourceGroup.Add(nvu, nvu.guid);
								}
							}
						}
					}
				}
			}
		}

		sourceGroup = null;
		sourceID = null;
		nvu = null;
		map = null;
		name = null;
		return false;
	}

	/// <summary>
	/// Applies each used name's equation to its instances, optionally checks for circular
	/// references, then runs Calculate. FoundCircRef and CircRefNVU report a cycle found by the
	/// check. Returns false when a cycle is found or the user cancels; a stalled Calculate does not
	/// change the result.
	/// </summary>
	public bool ApplyManagedEquations(ref bool FoundCircRef, ref clseNVU CircRefNVU, string ExcelSheetName = "", bool RunCalc = true) {
		bool success = true;
	    bool newvals = false;
	    newvals = false;

		bool allNVUsCalculated = true;

		foreach (clseName n in Names)
	    {
	        if (n.Used) {
	            n.ApplyEquationToInstances(ref newvals);
	            // allNVUsCalculated stays true only if every used name reported new values.
	            allNVUsCalculated &= newvals;
	        }
			if (ShouldStop_bln()) {
				return false;
			}
	    }

	    bool circTest = false;
	    clseName currName = null;
	    Collection currPath = null;
	    Collection CircRefPath = null;
	    clseNVU currNVU = null;

	    circTest = false;
	    // The cycle check runs only when NoCircCheck holds a non-empty value that converts to
	    // false. When the key is absent or blank, the check is skipped.
	    if (QUAVEZACollections.ItemExist_bln(Properties, "NoCircCheck")) {
	        if (Properties["NoCircCheck"].ToStr() != "") {                           
	            circTest = !Properties["NoCircCheck"].ToBool();
	        }
	    }
	    // At most two rounds. The first may run Calculate; if that stalls, the second round
	    // repeats the cycle check with RunCalc false and then leaves without calculating again.
	    while (true) {
			if (circTest) {
				bool cir = false;
			    foreach (clseName _tempForObj in Names)
			    {
			        currName = _tempForObj;
			        currPath = new Collection();
			        // Each name gets a fresh path collection, which is filled with the NVUs of any
			        // cycle it finds.
			        currName.CheckNVUsForCircularReference(ref FoundCircRef, ref CircRefNVU, currPath);
			        if (FoundCircRef)
			        {
			        	cir = true;
			            CircRefPath = new Collection();
			            foreach (clseNVU _tempForObj2 in currPath)
			            {
			                currNVU = _tempForObj2;
			                CircRefPath.Add(new Collection());
			                ((Collection)CircRefPath[CircRefPath.Count]).Add(currNVU.Parent.TagText);
			                ((Collection)CircRefPath[CircRefPath.Count]).Add(currNVU.Name);
			            }

			            // Each circular NVU is recorded once, keyed by its row text and name.
			            if (!QUAVEZACollections.ItemExist_bln(CircRefPaths, CircRefNVU.Parent.TagText + "." + CircRefNVU.Name))
			            {
			                CircRefPaths.Add(CircRefPath, CircRefNVU.Parent.TagText + "." + CircRefNVU.Name);
			                CircRefNVUs.Add(CircRefNVU.Parent.TagText + "." + CircRefNVU.Name);
			            }
			        }
			    }
				if (cir) {
					success = false;
					break;
				}
				// With the check on, a name that reported no new values ends the loop before
				// Calculate runs.
				if (!allNVUsCalculated) {
					break;
				}
		    }
		    if (!RunCalc)
		    {
		        break;
		    }
	        bool exitedDueToLoop;    
	        exitedDueToLoop = false;
	        if (!exitedDueToLoop) {
				// When Calculate stalls and a long chain has been identified, it runs once more;
				// the outcome is then read from exitedDueToLoop.
				if (!Calculate(ExcelSheetName, ref exitedDueToLoop)) {
		            if (!IdentifiedLongChain)
		            {
		                break;
		            }
		            Calculate(ExcelSheetName, ref exitedDueToLoop);
		        }
	        }
	        // Without a stall the loop ends here. After a stall it goes round once more with
	        // calculation switched off.
	        if (!exitedDueToLoop) {
	            break;
	        }
	        RunCalc = false;
	    }

	    currName = null;
	    currPath = null;
	    CircRefPath = null;
	    currNVU = null;
	    return success;
	}

	/// <summary>
	/// Solves the map for ActiveProduct. Rows the product does not pass through are switched off,
	/// SampleNVUs sets inputs to the product's values, system variables are refilled and Calculate
	/// runs. Each calculated NVU on a row the product passes through then stores its result:
	/// multi-product calculation NVUs in their distribution for this product, and all of them in
	/// RandomSamples keyed by product id. Returns false on every path.
	/// </summary>
	private bool ActiveProductSolve() {
		// Lets the window process pending messages, such as a cancel click, before each product is
		// solved.
		System.Windows.Forms.Application.DoEvents();
		
		foreach (clseTag t in Tags) {
			t.Off = ! t.DoesProductGoThroughCenter_bln(ActiveProduct["id"].ToStr());
		}
		
		// Every NVU is made uncalculated before SampleNVUs marks the inputs as solved, so only the
		// inputs keep their values.
		ResetCalculatedFlagsOnNVUs();
		
		SampleNVUs(true);
		FillSystemVars();
		bool exitedDueToLoop = false;
		Calculate("", ref exitedDueToLoop);
		foreach (clseName name in Names) {
			if (name.Equation != null) {
				foreach (clseNVU nvu in name.NVUs) {
					if (nvu.Parent.DoesProductGoThroughCenter_bln(ActiveProduct["id"].ToStr())) {
						if (nvu.IsMultiProductCalc_bln(false)) {
							// Percentages without a denominator unit are stored times 100, so a
							// calculated 0.25 is kept as 25. SampleNVUs divides percentage product
							// values by 100 when reading them back.
							if ((nvu.Unit.LCase() != "%") || (nvu.DUnit.LCase() != "none")) {
								nvu.Distribution.SetValueForProduct(ActiveProduct["id"].ToStr(), MigrationSupport.Utils.Format(nvu.CalculatedValue, "0.0000000000"));
							} else {
								nvu.Distribution.SetValueForProduct(ActiveProduct["id"].ToStr(), MigrationSupport.Utils.Format(nvu.CalculatedValue * 100d, "0.0000000000"));
							}
						}
						if (nvu.Distribution != null) {
							if (nvu.Distribution.IsVShape) {
      							if ((nvu.Unit.LCase() != "%") || (nvu.DUnit.LCase() != "none")) {
									QUAVEZACollections.AddItemToCollection(nvu.RandomSamples, nvu.CalculatedValue, ActiveProduct["id"].ToStr());
								}
								else {
									QUAVEZACollections.AddItemToCollection(nvu.RandomSamples, nvu.CalculatedValue, ActiveProduct["id"].ToStr());
								}
							}
						}
      				    if ((nvu.Unit.LCase() != "%") || (nvu.DUnit.LCase() != "none")) {
							QUAVEZACollections.AddItemToCollection(nvu.RandomSamples, nvu.CalculatedValue, ActiveProduct["id"].ToStr());
						}
						else {
							QUAVEZACollections.AddItemToCollection(nvu.RandomSamples, nvu.CalculatedValue, ActiveProduct["id"].ToStr());
						}
					}
				}
			}
		}
	    return false;
	}

	/// <summary>
	/// Shows a warning for every NVU whose value contains "xx", unless an equation for it exists
	/// and is marked exactly OFF. The warnings are shown, not collected, and the method returns
	/// true on every path.
	/// </summary>
	public bool CheckForUnfilledValues() {
		for (int i = 1; i <= Names.Count; i++)
		{
			clseName n = (clseName) Names[i];
			for (int j = 1; j <= n.NVUs.Count; j++)
			{
				clseNVU nvu = (clseNVU) n.NVUs[j];

				if (nvu.Value.IndexOf("xx") >= 0)
				{
					bool DoNotFailBecauseOffEquationExists = false;
					if (QUAVEZACollections.ItemExist_bln((Collection) NUMCurrSet["NUMEqnCol"], nvu.Name))
					{
						var currEqn = (Collection) ((Collection) NUMCurrSet["NUMEqnCol"])[n.Name];
						if ((string) currEqn["NUMEOnOff"] == "OFF")
						{
							DoNotFailBecauseOffEquationExists = true;
						}
					}
					if (!DoNotFailBecauseOffEquationExists)
					{
						QUAVEZAError.ShowWarningNoShape("(" + nvu.ID(false) + ")NVU " + nvu.ID(false) + " value must be numeric");
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Repeats sweeps over all names until a sweep finds every NVU already calculated, so a full
	/// solve always costs one extra sweep. In each sweep the visited flags are reset per name, and
	/// each uncalculated NVU tries to calculate itself. ExitedDueToLoop is set when the count of
	/// calculated NVUs stops changing for too long.
	/// </summary>
	private bool Calculate(string ExcelSheetName, ref bool ExitedDueToLoop)
	{
		ExitedDueToLoop = false;

		int numNVUsSolved = 0;
		numNVUsSolved = 0;

		bool allSolved = false;
		allSolved = false;
		int numLoops = 0;
		numLoops = 0;
		bool stopped = false;
		int oldNumNVUsSolved = 0;

		while (!allSolved)
		{
			allSolved = true;

			// With a long chain identified, each sweep starts a fresh chain record.
			if (IdentifiedLongChain) 
				LongCalculationChain = new Collection();

			foreach (clseName n in Names) 
			{
				ResetVisitedFlagsOnNVUs();

				foreach (clseNVU nvu in n.NVUs) 
				{
					if (!nvu.Calculated)
					{
						allSolved = false;
						nvu.Calculate(ExcelSheetName != "", ExcelSheetName, false, "");
						if (QUAVEZACollections.ItemExist_bln(Properties, "prod-start-t"))
						{
							if (nvu.Calculated)
							{
								numNVUsSolved++;
							}
						}
					}
				}

				if (ShouldStop_bln())
				{
					stopped = true;
					break;
				}
			}

			if (stopped)
				break;

			QUAVEZAWindowUtils.PlusPlus(ref numLoops);

			// The count is recomputed over all NVUs after the sweep. Progress is measured by
			// comparing it with the previous sweep's count.
			numNVUsSolved = 0;

			foreach (clseName n in Names) 
			{
				foreach (clseNVU nvu in n.NVUs) 
				{
					if (nvu.Calculated)
					{
						numNVUsSolved++;
					}
				}
			}

			if (numLoops > 0)
			{
				OnevtProgressUpdate_Event("Solving variable tree");
			}

			if (ShouldStop_bln())
			{
				break;
			}

			// Stall rule: no new NVU solved since the previous sweep, and more than ten sweeps per
			// row. With 4 rows, the solve gives up only when sweep 41 or later makes no progress.
			if (numNVUsSolved == oldNumNVUsSolved && numLoops > Tags.Count * 10)
			{
				MOD_Test.DebugO.Assert(false);
				ExitedDueToLoop = true;
				break;
			}

			oldNumNVUsSolved = numNVUsSolved;
		}

		// False tells the caller that the solve stalled.
		return !ExitedDueToLoop;
	}

	/// <summary>
	/// The cancellation check used throughout the solve. It is true only when a progress form is
	/// attached and its bCancel converts to true.
	/// </summary>
	public bool ShouldStop_bln()
	{
		bool functionReturnValue = false;
		functionReturnValue = false;

		if (ProgressForm != null)
		{
			functionReturnValue = ((object)ProgressForm.bCancel).ToBool();
		}
		return functionReturnValue;
	}

	/// <summary>
	/// Each row refills its own system variables. Returns false on every path.
	/// </summary>
	public bool FillSystemVars()
	{
		clseTag tag = null;
		foreach (clseTag _tempForObj in Tags)
		{
			tag = _tempForObj;
			tag.FillSystemVars();
		}
		tag = null;
		return false;
	}

	/// <summary>
	/// Tears down the map. It releases the quick masters (unless cached), names, rows, warnings and
	/// the units graph, and sets the main collections to null. Call it last: any later call that
	/// enumerates Names or Tags would fail on null.
	/// </summary>
	public bool Deallocate()
	{
		clseQuickMaster quickMaster = null;
		clseName name = null;
		clseTag tag = null;

		if (!QuickMastersAreCached)
		{
			foreach (clseQuickMaster _tempForObj in QuickMasters)
			{
				quickMaster = _tempForObj;
				QUAVEZAWindowUtils.CallDeallocate(quickMaster);
			}
		}
		QuickMasters = null;

		foreach (clseName _tempForObj2 in Names)
		{
			name = _tempForObj2;
			QUAVEZAWindowUtils.CallDeallocate(name);
		}
		Names = null;

		foreach (clseTag _tempForObj3 in Tags)
		{
			tag = _tempForObj3;
			tag.Deallocate();
		}
		Tags = null;
		VisitedNVUs = null;

		QUAVEZAWindowUtils.CallDeallocate(CurrSynchCriticalWarnings);
		QUAVEZAWindowUtils.CallDeallocate(CurrSynchNonCriticalWarnings);
		QUAVEZAWindowUtils.CallDeallocate(CurrSynchSilentWarnings);
		ProgressForm = null;
		QUAVEZAWindowUtils.CallDeallocate(UnitsGraph);

		tag = null;
		name = null;
		quickMaster = null;
		return false;
	}

	/// <summary>
	/// Sends Str to the sub-stage event when SubStatus is set, and to the main stage event
	/// otherwise.
	/// </summary>
	public bool RaiseProgressUpdate(string Str, bool SubStatus = false)
	{
		if (!SubStatus)
		{
			OnevtProgressUpdate_Event(Str);
		}
		else
		{
			OnevtProgressUpdateSub_Event(Str);
		}
		return false;
	}

	private bool ProcessIllegalPaths(Collection Paths, Collection PathsR)
	{
		return false;
	}

	private bool ProcessCommonAndSeparatePaths(Collection Paths, Collection PathsR)
	{
		return false;
	}

	/// <summary>
	/// Builds a fresh graph with one node per row that is not a calc arrow, keyed by TagText. Each
	/// node carries the row shape and quick master name, plus the tag itself when StoreTags is set.
	/// Downstream rows are then linked in both directions. All nodes are created first so the
	/// linking pass can look them up, so every downstream row must have a node from the first pass.
	/// </summary>
	public bool PopulateSimpleGraph(ref clsSimpleGraph GraphObj, bool StoreTags = false)
	{
		GraphObj = new clsSimpleGraph();
		clsSimpleNode node = null;

		clseTag tag = null;
		clseTag otherTag = null;
		clsSimpleNode otherNode = null;

		foreach (clseTag _tempForObj in Tags)
		{
			tag = _tempForObj;

			if (!tag.IsCalcArrow)
			{
				GraphObj.NewNode(tag.TagText, ref node);

				node.Shape = tag.IsARowShp;

				eVSMNVUHideShow.AddKeyedProperty(node.Properties, tag.QuickMasterName, "quick-master-name", true, false);

				if (StoreTags)
				{
					eVSMNVUHideShow.AddKeyedProperty(node.Properties, tag, "tag", true, false);
				}
			}
		}

		foreach (clseTag _tempForObj2 in Tags)
		{
			tag = _tempForObj2;

			if (!tag.IsCalcArrow)
			{
				node = (clsSimpleNode)GraphObj.Nodes[tag.TagText];

				foreach (clseTag _tempForObj3 in tag.DownstreamTags)
				{
					otherTag = _tempForObj3;

					otherNode = (clsSimpleNode)GraphObj.Nodes[otherTag.TagText];

					node.DownStream.Add(otherNode, otherNode.ID);
					otherNode.Upstream.Add(node, node.ID);
				}
			}
		}

		otherNode = null;
		otherTag = null;
		tag = null;
		node = null;
		return false;
	}

	/// <summary>
	/// Reports in HasSets whether product sets exist. The answer comes from the groups in
	/// ProductData, or, when SkipRowData is set, from any row whose quick master matches the
	/// product set center master name. The return value is always false.
	/// </summary>
	private bool ReadNoEntryData(ref bool HasSets)
	{
		bool functionReturnValue = false;
		HasSets = false;
		if (!SkipRowData)
		{
			//JSON paths
			if (ProductData != null)
			{
				if (QUAVEZACollections.ItemExist_bln(ProductData, "groups"))
				{
					HasSets = ((Collection)ProductData["groups"]).Count > 0;
				}
			}
			return functionReturnValue;
		}
		else
		{
			foreach (clseTag tag in Tags)
			{
				if (tag.QuickMasterName.LikeInsensitive(Declares_64bit.ProductSetCenterMastName())) {
					HasSets = true;
				}
			}
			
			return functionReturnValue;
		}
	}

	/// <summary>
	/// Returns the constant label "Set ID".
	/// </summary>
	public string DefaultProductIDName_str()
	{
		string functionReturnValue = "";
		functionReturnValue = "Set ID";

		return functionReturnValue;
	}

	/// <summary>
	/// Describes each path by the rows that use it. Every row gets its 1-based position as "id".
	/// Rows that are not calc arrows, not path filters and not listed in UnconnectedNodes mark
	/// their paths in a path-by-row table; all-paths rows use the paths of their arrows. Each path
	/// number from 1 to maxPathID then gets a key of one 0 or 1 per row. ExistingPathsKeyed maps
	/// each key to its path number, and ExistingPathsStr holds the keys in path order.
	/// </summary>
	private bool BuildExistingPathIDList(Collection ExistingPathsKeyed, Collection ExistingPathsStr, Collection UnconnectedNodes)
	{
		int maxPathID = 0;
		clseTag tag = null;
		Collection actualPaths = null;

		// The largest path id over all rows sizes the table; when there are no paths, nothing else
		// is built.
		for (int tagIndex = 1; tagIndex <= Tags.Count; tagIndex++)
		{
			tag = (clseTag)Tags[tagIndex];
			for (int pathIndex = 1; pathIndex <= tag.Paths.Count; pathIndex++)
			{
				string pathID = (string)tag.Paths[pathIndex];
				if (pathID.ToVal() > maxPathID)
				{
					maxPathID = pathID.ToInt();
				}
			}
		}

		if (maxPathID > 0)
		{
			bool[,] pathUsage = null;
			pathUsage = new bool[maxPathID + 1, Tags.Count + 1];
			int tagNum = 0;
			tagNum = 1;
			for (int tagIndex = 1; tagIndex <= Tags.Count; tagIndex++)
			{
				tag = (clseTag)Tags[tagIndex];
				eVSMNVUHideShow.AddKeyedProperty(tag.Properties, tagNum.ToStr(), "id", true, false);
				if (!tag.IsCalcArrow && !tag.PathShpIsFilter && !QUAVEZACollections.ItemExist_bln(UnconnectedNodes, tag.TagText))
				{
					if (!tag.IsAllPaths)
					{
						foreach (object pathID in tag.Paths)
						{
							pathUsage[pathID.ToInt(), tagNum] = true;
						}
					}
					else
					{
						actualPaths = new Collection();
						tag.GetActualPathsFromArrows(actualPaths);
						foreach (object pathID in actualPaths)
						{
							pathUsage[pathID.ToInt(), tagNum] = true;
						}
					}
				}
				tagNum++;
			}

			for (int pathNum = 1; pathNum <= maxPathID; pathNum++)
			{
				string[] usageBits = null;
				// Slot 0 stays null, and string.Join writes it as empty text, so each key has one
				// character per row. With three rows where path 2 is used by rows 1 and 3, its key
				// is "101".
				usageBits = new string[Tags.Count + 1];
				for (int tagIndex = 1; tagIndex <= Tags.Count; tagIndex++)
				{
					usageBits[tagIndex] = pathUsage[pathNum, tagIndex] ? "1" : "0";
				}
				string pathKey = "";
				pathKey = string.Join("", usageBits);
				QUAVEZACollections.AddItemToCollection(ExistingPathsKeyed, pathNum, pathKey);
				ExistingPathsStr.Add(pathKey);
			}
		}

		actualPaths = null;
		tag = null;
		return false;
	}

	/// <summary>
	/// Clears Visited only on the NVUs listed in VisitedNVUs, then starts a new empty list.
	/// </summary>
	public bool ResetVisitedFlagsOnNVUs()
	{
		clseNVU nvu = null;
		foreach (clseNVU _tempForObj in VisitedNVUs)
		{
			nvu = _tempForObj;
			nvu.Visited = false;
		}
		VisitedNVUs = new Collection();
		nvu = null;
		return false;
	}

	/// <summary>
	/// Marks every NVU uncalculated, including the temporary ones NewNVU created as calculated, so
	/// the next Calculate recomputes all of them.
	/// </summary>
	public bool ResetCalculatedFlagsOnNVUs()
	{
		clseNVU nvu = null;
		clseName name = null;
		foreach (clseName _tempForObj in Names)
		{
			name = _tempForObj;
			foreach (clseNVU _tempForObj2 in name.NVUs)
			{
				nvu = _tempForObj2;
				nvu.Calculated = false;
			}
		}
		name = null;
		nvu = null;
		return false;
	}

	/// <summary>
	/// Each name picks the Excel unit it will use; MultiProductSolve calls this before its first
	/// solve.
	/// </summary>
	public bool SetNameExcelUnits()
	{
		clseName name = null;
		foreach (clseName _tempForObj in Names)
		{
			name = _tempForObj;
			name.SelectExcelUnitToUse();
		}
		name = null;
		return false;
	}

	/// <summary>
	/// Prepares merge products before the mix solve. CreateMergeProducts builds them,
	/// ApplyMixDemandMerge supplies each product's demand, and off flags are set from that demand.
	/// Then, for every row NVU with a distribution whose quick master defines a merge rule, one
	/// merged value per merge product is computed and stored in the distribution under the merge
	/// product id. A component without demand, or zero total demand under a weighted rule, adds a
	/// critical warning and returns early. Returns false on every path.
	/// </summary>
	public bool MergeProducts()
	{
		bool functionReturnValue = false;
		Collection customerDemands = new Collection();
		Collection productDemands = new Collection();
		Collection mergedProductData;
		tellaNorMixedModel.CreateMergeProducts(ProductData, out mergedProductData, "merged");
		double totalDemand = 0d;
		tellaNorMixedModel.ApplyMixDemandMerge(this, ProductData, (Collection)ProductData["product centers"], ref customerDemands, ref productDemands, ref totalDemand, "", "", -1d, false);

		Collection mergeProducts = new Collection();
		Collection product = null;
		Collection merged = null;
		double demandTotal = 0d;
		bool missingDemand = false;
		double demand = 0d;
		int idx = 0;
		double weightedSum = 0d;

		foreach (object _tempForObj in (Collection)ProductData["products"])
		{
			product = (Collection)_tempForObj;
			// Components with no demand entry are reported and block the rule step. Components
			// with zero demand are switched off, and a merge product is off when its components'
			// demand sums to zero.
			if (product["is-a-merge"].ToBool())
			{
				QUAVEZACollections.AddItemToCollection(mergeProducts, product, product["id"].ToStr());
				demandTotal = 0d;
				foreach (object _tempForObj2 in (Collection)product["merged-products"])
				{
					merged = (Collection)_tempForObj2;
					if (!QUAVEZACollections.ItemExist_bln(productDemands, merged["id"]))
					{
						CurrSynchCriticalWarnings.Add(QUAVEZAError.NewWarningObj_wrn("Product '" + merged["id"].ToStr() + "' has no demand for the merge calculation. Ensure that it has at least one customer where its demand is set.", 1, "clseMap", "MergeProducts"));
						missingDemand = true;
					}
					else
					{
						demand = ((Collection)productDemands[merged["id"].ToStr()])["demand-sum"].ToDbl();
						if (demand == 0d)
						{
							eVSMNVUHideShow.AddKeyedProperty(merged, true, "off", true, false);
						}
						demandTotal += demand;
					}
				}
				eVSMNVUHideShow.AddKeyedProperty(product, demandTotal == 0d, "off", true, false);
			}
		}

		if (missingDemand)
		{
			return functionReturnValue;
		}

		foreach (clseTag tag in Tags)
		{
			foreach (clseNVU nvu in tag.Data)
			{
				clseQuickMaster quickMaster = null;
				quickMaster = null;
				// The NVU's own quick master takes priority over its row's quick master.
				if (nvu.QuickMaster != null)
				{
					quickMaster = nvu.QuickMaster;
				}
				else if (tag.QuickMaster != null)
				{
					quickMaster = tag.QuickMaster;
				}

				if (quickMaster != null)
				{
					// The rule key is the NVU name run through ReplaceMult_str with an underscore
					// and the listed characters, followed by "_mergerule". NVUs without a
					// distribution are skipped.
					if (QUAVEZACollections.ItemExist_bln(quickMaster.Properties, eVSMCalc.ReplaceMult_str(nvu.Name, "_", new object[] { " ", "%", "*", "+", "-" }) + "_mergerule") && nvu.Distribution != null)
					{
						nvu.TraceCol.Add("MergeRule found for NVU: " + quickMaster.Properties[eVSMCalc.ReplaceMult_str(nvu.Name, "_", new object[] { " ", "%", "+", "-", "*" }) + "_mergerule"].ToStr(), "");
						Collection productValues = null;
						Collection productDemandValues = null;
						string productList = "";
						productList = "";

						foreach (Collection mergeProduct in mergeProducts)
						{
							product = mergeProduct;
							// Merge products that are off get only a trace line.
							if (!product["off"].ToBool())
							{
								productValues = new Collection();
								productDemandValues = new Collection();
								demandTotal = 0d;
								double maxValue = 0d;
								bool foundMax = false;
								double minValue = 0d;
								bool foundMin = false;
								double valueSum = 0d;
								int valueCount = 0;
								string calcDescription = "";
								string valuesDescription = "";
								string demandsDescription = "";
								string maxProduct = "";
								string minProduct = "";
								nvu.TraceCol.Add("", "");

								foreach (object _tempForObj3 in (Collection)product["merged-products"])
								{
									merged = (Collection)_tempForObj3;
									productList = productList + (productList != "" ? ", " : "") + merged["id"].ToStr();
									object productValue = null;
									bool valueFound = false;
									string valueUnit = string.Empty;
									string valueDUnit = string.Empty;
									bool valueIsDefault = false;
									// Each component's value for this NVU is collected together
									// with its demand, both keyed by component id. Only components
									// with positive demand feed the max, min, sum and average and
									// their descriptions. The weighted rules use every component,
									// where zero demand adds nothing.
									nvu.GetValueForProduct(merged["id"].ToStr(), ref productValue, ref valueFound, true, string.Empty, ref valueUnit, ref valueDUnit, true, ref valueIsDefault);
									QUAVEZACollections.AddItemToCollection(productValues, productValue, merged["id"].ToStr());
									QUAVEZACollections.AddItemToCollection(productDemandValues, ((Collection)productDemands[merged["id"].ToStr()])["demand-sum"], merged["id"].ToStr());
									demand = ((Collection)productDemands[merged["id"].ToStr()])["demand-sum"].ToDbl();
									demandTotal += demand;
									if (demand > 0d)
									{
										demandsDescription = demandsDescription + (demandsDescription != "" ? "," : "") + merged["id"].ToStr() + "=" + ((Collection)productDemands[merged["id"].ToStr()])["demand-sum"].ToStr();
										// The found flags let the first value set the max or min
										// even when it is negative or zero.
										if (productValue.ToDbl() > maxValue || !foundMax)
										{
											foundMax = true;
											maxValue = productValue.ToDbl();
											maxProduct = merged["id"].ToStr();
										}
										if (productValue.ToDbl() < minValue || !foundMin)
										{
											foundMin = true;
											minValue = productValue.ToDbl();
											minProduct = merged["id"].ToStr();
										}
										valuesDescription = valuesDescription + (valuesDescription != "" ? "," : "") + merged["id"].ToStr() + "=" + productValue.ToStr();
										valueSum += productValue.ToDbl();
										valueCount++;
									}
								}

								double mergedValue = 0d;
								mergedValue = 0d;
								switch (quickMaster.Properties[eVSMCalc.ReplaceMult_str(nvu.Name, "_", new object[] { " ", "%", "+", "-", "*" }) + "_mergerule"].ToStr())
								{
									// swa is the demand-weighted average of the collected values.
									// For example, values 10 and 20 with demands 1 and 3 give (10
									// + 60) / 4 = 17.5.
									case "swa":
										weightedSum = 0d;
										for (idx = 1; idx <= productValues.Count; idx++)
										{
											weightedSum += productValues[idx].ToDbl() * productDemandValues[idx].ToDbl();
											calcDescription = calcDescription + (calcDescription != "" ? "," : "") + ((Collection)((Collection)product["merged-products"])[idx])["id"].ToStr() + "=" + productValues[idx].ToStr() + "*" + productDemandValues[idx].ToStr();
										}
										if (demandTotal == 0d)
										{
											CurrSynchCriticalWarnings.Add(QUAVEZAError.NewWarningObj_wrn("Zero demand found for products " + productList + " for " + nvu.ID(false) + " for demand weighted average", 0, "clseMap", "MergeProducts", nvu.ShapeDisp_shp()));
											return functionReturnValue;
										}
										mergedValue = weightedSum / demandTotal;
										calcDescription = "Simple Weighted Average - Using SUM(" + calcDescription + ") / SUM(" + demandsDescription + ")";
										break;
									// wa weights the result of the name's WA_ equation per
									// component instead of the stored value. ActiveProduct is set
									// to each component so the equation evaluates for it, and the
									// result is converted to this NVU's unit and denominator unit
									// before weighting. An evaluation error ends the component
									// loop, and the sum so far is used.
									case "wa":
										weightedSum = 0d;
										if (QUAVEZACollections.ItemExist_bln(Names, "WA_" + nvu.Name))
										{
											clseName waName = null;
											waName = (clseName)Names["WA_" + nvu.Name];
											if (waName.EquationStr != "")
											{
												idx = 1;
												nvu.TraceCol.Add("Calculating input value using WA equation", "");
												nvu.TraceCol.Add("   Using equation:", "");
												nvu.TraceCol.Add(waName.EquationStr, "");
												foreach (object _tempForObj4 in (Collection)product["merged-products"])
												{
													merged = (Collection)_tempForObj4;
													ActiveProduct = merged;
													Collection parsedEquation = null;
													string evalError = "";
													double evalResult = 0d;
													string finalEquation = "";
													bool evalFlag = false;
													tag.EvaluateEquationStr(ref waName.EquationStr, ref parsedEquation, ref finalEquation, ref evalResult, ref evalError, ref evalFlag);
													if (evalError == "")
													{
														UnitsGraph.ConvertUnit(ref evalResult, waName.DefaultUnit, nvu.Unit, null, "");
														UnitsGraph.ConvertDUnit(ref evalResult, waName.DefaultDUnit, nvu.DUnit, false, null, "");
														nvu.TraceCol.Add("   Final eqn for eval:" + finalEquation, "");
														nvu.TraceCol.Add("   Managed eqn result for " + merged["id"].ToStr() + ": " + evalResult.ToStr(), "");
														// productDemandValues is indexed by position, which
														// matches the component order because both loops
														// walk merged-products in the same order.
														weightedSum += evalResult * productDemandValues[idx].ToDbl();
														calcDescription = calcDescription + (calcDescription != "" ? "," : "") + merged["id"].ToStr() + "=" + evalResult.ToStr() + " * " + productDemandValues[idx].ToStr();
													}
													else
													{
														nvu.TraceCol.Add("   Managed eqn error", "");
														nvu.TraceCol.Add("      " + evalError, "");
														break;
													}
													idx++;
												}
												calcDescription = "SUM(" + calcDescription + ") / SUM(" + demandsDescription + ")";
												if (demandTotal == 0d)
												{
													CurrSynchCriticalWarnings.Add(QUAVEZAError.NewWarningObj_wrn("Zero demand found for products " + productList + " for " + nvu.ID(false) + " for demand weighted average", 0, "clseMap", "MergeProducts", nvu.ShapeDisp_shp()));
													return functionReturnValue;
												}
												mergedValue = weightedSum / demandTotal;
												ActiveProduct = null;
											}
											else
											{
												nvu.TraceCol.Add("WA equation is blank, not doing calculation", "");
											}
										}
										else
										{
											nvu.TraceCol.Add("Weighted Average equation for " + nvu.NameObj.NameProper + " is missing", "");
										}
										break;
									case "sum":
										mergedValue = valueSum;
										calcDescription = "Sum - Using SUM(" + valuesDescription + ")";
										break;
									case "max":
										mergedValue = maxValue;
										calcDescription = "Max - Using Max val (" + maxProduct + "=" + maxValue.ToStr() + ")";
										break;
									case "min":
										mergedValue = minValue;
										calcDescription = "Min - Using Min val (" + minProduct + "=" + minValue.ToStr() + ")";
										break;
									case "avg":
										// This is the plain mean of the components with demand. For
										// example, values 10 and 20 give 15.
										mergedValue = valueCount > 0 ? valueSum / valueCount : 0d;
										calcDescription = "Avg - Using SUM(" + valuesDescription + ") / " + valueCount.ToString();
										break;
									case "unit":
										mergedValue = 1d;
										calcDescription = "Unit - Using Unit value of 1";
										break;
									// An unknown rule leaves the merged value at 0.
									default:
										break;
								}

								// The merged value is stored in the distribution keyed by the
								// merge product id, together with trace lines describing the
								// calculation.
								QUAVEZACollections.AddItemToCollection(nvu.Distribution.ListIndices, product["id"], product["id"].ToStr());
								QUAVEZACollections.AddItemToCollection(nvu.Distribution.ListItems, mergedValue, product["id"].ToStr());
								nvu.TraceCol.Add("Merge Rule Applied for product " + product["id"].ToStr(), "");
								nvu.TraceCol.Add(calcDescription, "");
								nvu.TraceCol.Add("Merge Rule Result: " + mergedValue.ToStr(), "");
							}
							else
							{
								nvu.TraceCol.Add("No merge rule applied for " + product["id"].ToStr() + " as it has zero demand", "");
							}
						}
					}
					else
					{
						nvu.TraceCol.Add("No MergeRule found", "");
					}
				}
			}
		}
		return functionReturnValue;
	}

	/// <summary>
	/// Sets input values before a solve. For each NVU with a distribution that is neither a
	/// multi-product calculation nor V-shaped, the value becomes a fresh random sample or, with
	/// SetForActiveProduct, the active product's value (OrigValue when the product has none). That
	/// value is added to RandomSamples and the NVU is marked calculated. NVUs without a
	/// distribution, and multi-product calculations, are marked uncalculated so Calculate solves
	/// them; V-shaped ones are left untouched. A false Bill.g_bRunOK ends the method early.
	/// </summary>
	private bool SampleNVUs(bool SetForActiveProduct = false)
	{
		clseName name = null;
		clseNVU nvu = null;
		foreach (clseName _tempForObj in Names)
		{
			name = _tempForObj;
			foreach (clseNVU _tempForObj2 in name.NVUs)
			{
				nvu = _tempForObj2;
				if (nvu.Distribution != null && !nvu.IsMultiProductCalc_bln(false))
				{
					if (!nvu.Distribution.IsVShape)
					{
						if (!SetForActiveProduct)
						{
							nvu.Value = nvu.Distribution.Sample_dbl(-1d, nvu.Distribution.ShouldAllowNeg_bln(false), 0).ToStr();
						}
						else
						{
							bool valueFound = false;
							object productValue = "";
							string valueUnit = string.Empty;
							string valueDUnit = string.Empty;
							bool valueIsDefault = false;
							nvu.GetValueForProduct(ActiveProduct["id"].ToStr(), ref productValue, ref valueFound, true, string.Empty, ref valueUnit, ref valueDUnit, false, ref valueIsDefault);
							if (valueFound)
							{
								if (nvu.Unit.LCase() != "%")
								{
									nvu.Value = productValue.ToStr();
								}
								else
								{
									// Product values for percentage units are divided by 100, so
									// "25" becomes 0.25.
									nvu.Value = (eVSMCalc.UserStrValue(productValue.ToStr()) / 100d).ToStr();
								}
							}
							else
							{
								nvu.Value = nvu.OrigValue;
							}
						}
						if (!Bill.g_bRunOK)
						{
							return false;
						}
						nvu.RandomSamples.Add(eVSMCalc.UserStrValue(nvu.Value));
						nvu.CalculatedValue = eVSMCalc.UserStrValue(nvu.Value);
						nvu.Calculated = true;
					}
				}
				else
				{
					nvu.Calculated = false;
				}
			}
		}
		nvu = null;
		name = null;
		return false;
	}

	/// <summary>
	/// Serializes the map into ColObj as keyed collections. The sections are: page and solve status
	/// properties, version and mode flags, size, stencil, quick masters, copies of products and
	/// product sets, each row via MakeJSONCol, unit conversion edges, and the three warning lists.
	/// With SetNodeType, each item also gets a node type label. Returns false on every path.
	/// </summary>
	public bool ToKeyedCollection(Collection ColObj, bool SetNodeType = false, bool UseCalcValues = false)
	{
		// The page name comes from the attached page or, when there is none, from Properties.
		if (Page != null)
		{
			eVSMNVUHideShow.AddKeyedProperty(ColObj, (object)Page.Name, "page-name", true, false);
		}
		else if (QUAVEZACollections.ItemExist_bln(Properties, "page-name"))
		{
			eVSMNVUHideShow.AddKeyedProperty(ColObj, Properties["page-name"], "page-name", true, false);
		}
		if (QUAVEZACollections.ItemExist_bln(Properties, "solve-failed"))
		{
			eVSMNVUHideShow.AddKeyedProperty(ColObj, QUAVEZAText.CStrSS(Properties["solve-failed"]), "solve-fail", true, false);
		}
		if (QUAVEZACollections.ItemExist_bln(Properties, "solve-error"))
		{
			eVSMNVUHideShow.AddKeyedProperty(ColObj, QUAVEZAText.CStrSS(Properties["solve-error"]), "solve-error", true, false);
		}
		if (QUAVEZACollections.ItemExist_bln(Properties, "solve-trace"))
		{
			eVSMNVUHideShow.AddKeyedProperty(ColObj, QUAVEZAText.CStrSS(Properties["solve-trace"]), "solve-trace", true, false);
		}
		if (QUAVEZACollections.ItemExist_bln(Properties, "solve-error-num"))
		{
			eVSMNVUHideShow.AddKeyedProperty(ColObj, QUAVEZAText.CStrSS(Properties["solve-error-num"]), "solve-error-num", true, false);
		}

		// The version of the running assembly is written with the output.
		string appVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
		eVSMNVUHideShow.AddKeyedProperty(ColObj, appVersion, "app-vers", true, false);
		eVSMNVUHideShow.AddKeyedProperty(ColObj, IsBaseMap.ToStr(), "is-base-map", true, false);
		eVSMNVUHideShow.AddKeyedProperty(ColObj, LaxParse.ToStr(), "lax-parse", true, false);
		eVSMNVUHideShow.AddKeyedProperty(ColObj, NoUpdateVisio.ToStr(), "no-update-visio", true, false);
		eVSMNVUHideShow.AddKeyedProperty(ColObj, NoPercentConvert.ToStr(), "no-percent-convert", true, false);
		eVSMNVUHideShow.AddKeyedProperty(ColObj, NUMVersion, "num-version", true, false);

		clseQuickMaster quickMaster = null;
		Collection product = null;
		Collection productCopy = null;
		clseTag tag = null;
		Collection tagCol = null;
		clsUnitEdge edge = null;
		Collection edgeCol = null;
		clsWarning warning = null;
		int warningNum = 0;
		string warningStr = "";

		if (Page != null)
		{
			eVSMNVUHideShow.AddKeyedProperty(ColObj, (object)Page.Name, "name", true, false);
			double pageSize = 0d;
			eVSMNVUHideShow.AddKeyedProperty(ColObj, pageSize, "width", true, false);
			eVSMNVUHideShow.AddKeyedProperty(ColObj, pageSize, "height", true, false);
		}
		else
		{
			if (QUAVEZACollections.ItemExist_bln(Properties, "name"))
			{
				eVSMNVUHideShow.AddKeyedProperty(ColObj, Properties["name"], "name", true, false);
			}
			if (QUAVEZACollections.ItemExist_bln(Properties, "width"))
			{
				eVSMNVUHideShow.AddKeyedProperty(ColObj, Properties["width"], "width", true, false);
			}
			if (QUAVEZACollections.ItemExist_bln(Properties, "height"))
			{
				eVSMNVUHideShow.AddKeyedProperty(ColObj, Properties["height"], "height", true, false);
			}
		}

		if (QuickStencil != null)
		{
			eVSMNVUHideShow.AddKeyedProperty(ColObj, ((object)QuickStencil.Title).ToStr(), "stencil", true, false);
		}
		else
		{
			eVSMNVUHideShow.AddKeyedProperty(ColObj, "", "stencil", true, false);
		}

		// Each list section starts with an empty entry keyed "keys" before its items; quick
		// masters are then stored keyed by their own name.
		eVSMNVUHideShow.AddKeyedProperty(ColObj, new Collection(), "quick-masters", true, false);
		((dynamic)ColObj["quick-masters"]).Add(new Collection(), "keys");
		foreach (clseQuickMaster _tempForObj in QuickMasters)
		{
			quickMaster = _tempForObj;
			eVSMNVUHideShow.AddKeyedProperty((Collection)ColObj["quick-masters"], quickMaster.Name, quickMaster.Name, true, false);
		}

		eVSMNVUHideShow.AddKeyedProperty(ColObj, new Collection(), "products", true, false);
		foreach (object _tempForObj2 in (Collection)ProductData["products"])
		{
			product = (Collection)_tempForObj2;
			productCopy = new Collection();
			// Each product goes into a new collection, so adding nodetype below leaves ProductData
			// unchanged.
			eVSMNVUHideShow.CopyKeyedCollection(product, productCopy, false, false, true, null);
			if (SetNodeType)
			{
				eVSMNVUHideShow.AddKeyedProperty(productCopy, "product", "nodetype", true, false);
			}
			QUAVEZACollections.AddItemToCollection((Collection)ColObj["products"], productCopy, productCopy["id"].ToStr());
		}

		eVSMNVUHideShow.AddKeyedProperty(ColObj, new Collection(), "product-sets", true, false);
		foreach (object _tempForObj3 in (Collection)ProductData["groups"])
		{
			product = (Collection)_tempForObj3;
			productCopy = new Collection();
			// Product sets are copied the same way into new collections, passing a collection that
			// names TagText and product-center to the copy.
			eVSMNVUHideShow.CopyKeyedCollection(product, productCopy, false, false, false, QUAVEZACollections.NewCollectionVKPairs_col(true, new object[] { "TagText", "product-center" }));
			if (SetNodeType)
			{
				eVSMNVUHideShow.AddKeyedProperty(productCopy, "product-set", "nodetype", true, false);
			}
			QUAVEZACollections.AddItemToCollection((Collection)ColObj["product-sets"], productCopy, productCopy["id"].ToStr());
		}

		eVSMNVUHideShow.AddKeyedProperty(ColObj, ProductData["mergeperc"], "mergeperc", true, false);

		eVSMNVUHideShow.AddKeyedProperty(ColObj, new Collection(), "tags", true, false);
		((dynamic)ColObj["tags"]).Add(new Collection(), "keys");
		foreach (clseTag _tempForObj4 in Tags)
		{
			tag = _tempForObj4;
			tagCol = new Collection();
			tag.MakeJSONCol(tagCol, SetNodeType, UseCalcValues);
			if (SetNodeType)
			{
				eVSMNVUHideShow.AddKeyedProperty(tagCol, "tag-obj", "nodetype", true, false);
				eVSMNVUHideShow.AddKeyedProperty(tagCol, tag.TagText, "id", true, false);
			}
			// Rows are keyed by the tag-text entry that MakeJSONCol produced.
			eVSMNVUHideShow.AddKeyedProperty((Collection)ColObj["tags"], tagCol, tagCol["tag-text"].ToStr(), true, false);
		}

		eVSMNVUHideShow.AddKeyedProperty(ColObj, new Collection(), "unit-edges", true, false);
		((dynamic)ColObj["unit-edges"]).Add(new Collection(), "keys");
		foreach (clsUnitEdge _tempForObj5 in UnitsGraph.Edges)
		{
			edge = _tempForObj5;
			edgeCol = new Collection();
			if (SetNodeType)
			{
				eVSMNVUHideShow.AddKeyedProperty(edgeCol, "units-conv", "nodeType", true, false);
				eVSMNVUHideShow.AddKeyedProperty(edgeCol, edge.FromUnit.Unit + "_" + edge.ToUnit.Unit, "id", true, false);
			}
			eVSMNVUHideShow.AddKeyedProperty(edgeCol, edge.FromUnit.Unit, "from-unit", true, false);
			eVSMNVUHideShow.AddKeyedProperty(edgeCol, edge.ToUnit.Unit, "to-unit", true, false);
			eVSMNVUHideShow.AddKeyedProperty(edgeCol, edge.Value, "value", true, false);
			// Edges are keyed by the from-unit and to-unit joined with an underscore.
			eVSMNVUHideShow.AddKeyedProperty((Collection)ColObj["unit-edges"], edgeCol, edgeCol["from-unit"].ToStr() + "_" + edgeCol["to-unit"].ToStr(), true, false);
		}

		eVSMNVUHideShow.AddKeyedProperty(ColObj, new Collection(), "critical-warnings", true, false);
		((dynamic)ColObj["critical-warnings"]).Add(new Collection(), "keys");
		foreach (clsWarning _tempForObj6 in CurrSynchCriticalWarnings)
		{
			warning = _tempForObj6;
			// warningNum is not reset between the three warning lists, so the keys keep counting
			// on across them.
			QUAVEZAWindowUtils.PlusPlus(ref warningNum);
			warning.Serialize(ref warningStr);
			eVSMNVUHideShow.AddKeyedProperty((Collection)ColObj["critical-warnings"], warningStr, warningNum.ToStr(), true, false);
		}

		eVSMNVUHideShow.AddKeyedProperty(ColObj, new Collection(), "non-critical-warnings", true, false);
		((dynamic)ColObj["non-critical-warnings"]).Add(new Collection(), "keys");
		foreach (clsWarning _tempForObj7 in CurrSynchNonCriticalWarnings)
		{
			warning = _tempForObj7;
			QUAVEZAWindowUtils.PlusPlus(ref warningNum);
			warning.Serialize(ref warningStr);
			eVSMNVUHideShow.AddKeyedProperty((Collection)ColObj["non-critical-warnings"], warningStr, warningNum.ToStr(), true, false);
		}

		eVSMNVUHideShow.AddKeyedProperty(ColObj, new Collection(), "silent-warnings", true, false);
		((dynamic)ColObj["silent-warnings"]).Add(new Collection(), "keys");
		foreach (clsWarning _tempForObj8 in CurrSynchSilentWarnings)
		{
			warning = _tempForObj8;
			QUAVEZAWindowUtils.PlusPlus(ref warningNum);
			warning.Serialize(ref warningStr);
			eVSMNVUHideShow.AddKeyedProperty((Collection)ColObj["silent-warnings"], warningStr, warningNum.ToStr(), true, false);
		}

		quickMaster = null;
		tagCol = null;
		tag = null;
		edge = null;
		edgeCol = null;
		warning = null;
		return false;
	}
}

}
