using System;
using Microsoft.VisualBasic;
using MigrationSupport;

namespace telroRia

{
public static class QUAVEZAError
{
	
	
	/// <summary>
	/// Always throws, so the bool return value is never produced. ShpObj must expose a Name member,
	/// or the dynamic access fails before the throw.
	/// </summary>
	public static bool ShowWarning(string warning, object ShpObj, object WarnShp = null,
	                        string HelpMeFixRoutine = "", Microsoft.VisualBasic.Collection FixItArguments = null)
	{
		string ErrorDetail = "";
		string MessageLineFeed = "";
		string MessageDetail = "Status    :  Exiting the Function\r\n\r\nProblem  :  " + warning + "\r\n\r\nLocation :  A Red circle has been placed over problem shape: " + ((object) ((dynamic) ShpObj).Name).ToStr();
		
		ErrorDetail = MessageDetail;
		
        // The "wrn" prefix is what marks the exception as a warning and not a fault.
        throw new Exception("wrn"+ErrorDetail);
	}
	
    /// <summary>

    ///     ShowWarningNoShape raises the warning as an exception whose message starts with "wrn".

    /// </summary>
    /// <param name="warning">  The warning message. </param>
	
	public static bool ShowWarningNoShape(string warning,
										  string strModule = "",
										  string strProcedure = "",
										  bool ForceDisplay = false,
										  string StatusText = "Exiting the Function",
										  MigrationSupport.Utils.MsgBoxStyle MsgBoxStyle = MigrationSupport.Utils.MsgBoxStyle.Exclamation,
										  string strCaption = "eVSM Warning",
									      string MessageStart = "Problem")
	{
		object shpObj = null;
		string MessageDetail = "";
		
		MessageDetail = (StatusText != "" ? "Status    :  " + StatusText + "\r\n\r\n" : "") + MessageStart + "  :  " + warning;
		
        // Only the raw warning text is thrown. MessageDetail and the display options are not part
        // of the message.
        throw new Exception("wrn"+warning);
	}
	
	public static int gErrorNum = 0;
	public static string gErrorDesc = "";
	public static string gErrorMod = "";
	public static string gErrorRout = "";
	public static int gErrorLine = 0;
	
	/// <summary>

	///     NewWarningObj_wrn raises the warning message as an exception, prefixed with the name of the primary object when known.

	/// </summary>
	/// <param name="Message">              The warning message to appear. </param>
	/// <param name="PrimaryObject">    The tag or NVU the warning refers to. </param>
	public static clsWarning NewWarningObj_wrn(string Message, int NUM, string strModule, string Routine, object PrimaryObject = null, string HelpMeFixRoutine = "", Microsoft.VisualBasic.Collection FixItArguments = null)
	{
		clsWarning NewWarningObj_wrn = default(clsWarning);
		string ShapeName = "";
		
		if (PrimaryObject != null)
		{
			// The match is on the runtime type name, so any other type adds no shape name.
			if (PrimaryObject.GetType().Name == "clseTag")
			{
				var TheTag = (clseTag) PrimaryObject;
				ShapeName = TheTag.TagText;
			}
			else if (PrimaryObject.GetType().Name == "clseNVU")
			{
				var TheNVU = (clseNVU) PrimaryObject;
				ShapeName = TheNVU.ID();
			}
		}
		
        throw new Exception("wrn" + (ShapeName != "" ? "("+ShapeName+")" : "") +Message);
	}
	private static bool gShowingError = false;
	public static Microsoft.VisualBasic.Collection gErrorSink = null; // if this is a Collection we add non-USer error messages
	public static Microsoft.VisualBasic.Collection gMessageSink = null; // if this is a Collection we add non-USer messages
}
}
