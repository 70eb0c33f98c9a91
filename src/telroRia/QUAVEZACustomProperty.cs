/*
 * Keeps shared call-tracking state in static collections and joins collection items into text.
 * SetCallPhase stores the current phase name and a tick count. It can also log the phase to a
 * caller's collection, to TimeObservations when recording is on, and to the newest CallStackVars
 * entry through AppendCallStackVars.
 */
using Microsoft.VisualBasic;
using MigrationSupport;
using Scripting;

namespace telroRia
{
public static class QUAVEZACustomProperty
{
	
	// Write custom property Procedures in this routine.

	public static Microsoft.VisualBasic.Collection CallStack = new Microsoft.VisualBasic.Collection();
	public static Microsoft.VisualBasic.Collection CallStackStartTime = new Microsoft.VisualBasic.Collection();
	public static Microsoft.VisualBasic.Collection CallStackVars = new Microsoft.VisualBasic.Collection();
	public static Microsoft.VisualBasic.Collection CallStackTimes = new Microsoft.VisualBasic.Collection();
	public static string CallPhase = "";
	public static int CallPhaseT = 0;
	public static Microsoft.VisualBasic.Collection TimeObservations = new Microsoft.VisualBasic.Collection();
	public static bool dRecordTimeObservations = false;
	static Microsoft.VisualBasic.Collection TimeKeepers = new Microsoft.VisualBasic.Collection();
	public static Scripting.TextStream PerfWriter = null;
	
	public static bool Col2Str(Microsoft.VisualBasic.Collection TheCol, ref string ReturnStr, string Separator = ",")
	{
		bool Col2Str = false;
		ReturnStr = "";
		foreach (object TheElement in TheCol)
		{
			// A separator is added only once ReturnStr is non-empty, so items "a","b" give "a,b",
			// but a first item that converts to "" adds no separator before the next.
			ReturnStr = ReturnStr + (ReturnStr != "" ? Separator : "") + TheElement.ToStr();
		}
		return Col2Str;
	}
	
	
	
	public static bool SetCallPhase(string Phase, bool SaveInCallStackVars = true, Microsoft.VisualBasic.Collection LogColToAddTo = null, bool bSetVisio = false)
	{
		bool SetCallPhase = false;
		SetCallPhase = true;
		
		if (LogColToAddTo != null)
		{
			LogColToAddTo.Add(Phase);
		}
		
		if (dRecordTimeObservations)
		{
			// Each observation is its own collection, holding the "Phase:" label first and the
			// tick count second.
			TimeObservations.Add(new Microsoft.VisualBasic.Collection());
			((Microsoft.VisualBasic.Collection) TimeObservations[TimeObservations.Count]).Add("Phase:" + Phase);
			((Microsoft.VisualBasic.Collection) TimeObservations[TimeObservations.Count]).Add(Declares_64bit.GetTickCount());
		}
		
		if (SaveInCallStackVars)
		{
			AppendCallStackVars(Phase);
		}
		int i = 0;
		
		//calculate time at begining for time perf log:
		i = Declares_64bit.GetTickCount();
		
		// This tick is read after the logging above, so it can differ from the tick stored in
		// TimeObservations.
		CallPhaseT = i;
		CallPhase = Phase;
		
		return SetCallPhase;
	}
	
	
	
	
	
	
	
	// all of the following should be in global proc area, but are here for convenience
	
	
	public static bool AppendCallStackVars(params object[] Vars)
	{
		bool AppendCallStackVars = false;
		AppendCallStackVars = true;
		// When CallStackVars is empty nothing is stored. Otherwise each argument is added in order
		// to its last entry, which is reached dynamically and so must have an Add method.
		if (CallStackVars.Count > 0)
		{
			foreach (var TheVar in Vars)
			{
				((dynamic) CallStackVars[CallStackVars.Count]).Add(TheVar);
			}
		}
		return AppendCallStackVars;
	}
}
}
