/*
 * Holds the collections that describe a quick master, such as variables, tags, chart variables and
 * properties, plus a lookup that reads one property from a shape. GetPropertyValue first looks in
 * the shape's Properties. If the name is missing there, it parses the shape's FullHiddenDataStr
 * entry and, when the name is found, stores the value back into Properties so later lookups take
 * the first branch.
 */
using Microsoft.VisualBasic;
using MigrationSupport;
using System;

namespace telroRia
{
public class clseQuickMaster : IDisposable
{
	public string Name = "";
	public Collection Variables = new Collection();
	public Collection VariableDisplayInfo = new Collection();
	public Collection HiddenVariables = new Collection();
	public Collection HiddenUnusedVariables = new Collection();
	public Collection InputVariables = new Collection();
	public Collection Tags = new Collection();
	public Collection ChartVars = new Collection();
	public Collection Properties = new Collection();

	public clseQuickMaster()
	{
		this.Class_Initialize();
	}

	private void Class_Initialize()
	{
	}

	public bool GetPropertyValue(eShape Var, string Name, ref string Value, ref bool VarExists)
	{
		if(QUAVEZACollections.ItemExist_bln(Var.Properties, Name))
		{
			if(Utils.IsObject(Var.Properties[Name]))
			{
				Value = (string) Var.Properties[Name];
			}
			else
			{
				Value = (Var.Properties[Name]).ToStr();
			}
		}
		else if(QUAVEZACollections.ItemExist_bln(Var.Properties, "FullHiddenDataStr"))
		{
			string hiddenStr = "";
			hiddenStr = (Var.Properties["FullHiddenDataStr"]).ToStr();
			string valStr = "";
			eVSMNVUHideShow.QueryHiddenDataAttr(hiddenStr, Name, ref valStr, ref VarExists);
			if(VarExists)
			{
				eVSMNVUHideShow.AddKeyedProperty(Var.Properties, valStr, Name, true, false);
			}
			Value = valStr;
		}

		// Always returns false, so results come back only through Value and VarExists. If neither
		// property exists, both are left unchanged, and VarExists is also untouched when the name
		// is found directly.
		return false;
	}

	private bool _disposed = false;
	public void Dispose()
	{
		this.Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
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
