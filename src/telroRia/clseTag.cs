/*
 * Holds one tag of a map, with its named value-unit entries (NVUs), its arrow and pipe links to
 * neighbouring tags, the paths it lies on and its free-form properties. Path membership runs
 * through IsOnPath_bln and IsOnAPath_bln, which DoesProductGoThroughCenter_bln uses to decide
 * whether a product passes through the tag. MakeJSONCol turns the tag into nested keyed
 * collections and uses that same product test. Arrow tags get their paths from the tags at their
 * two ends (PopulatePathsForArrow, PopulatePathsForArrow2). Deallocate clears the links, so no
 * member that reads them should be called afterwards. All collections here are Visual Basic
 * Collections, indexed from 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace telroRia
{
	public class clseTag : IDisposable
	{
		public bool MakeJSONCol(Microsoft.VisualBasic.Collection ColObj, bool SetNodeType = false, bool UseCalcValues = false)
		{
			eVSMNVUHideShow.AddKeyedProperty(ColObj, TagText, "tag-text", true, false);
			eVSMNVUHideShow.AddKeyedProperty(ColObj, IsARowText, "row-text", true, false);
			eVSMNVUHideShow.AddKeyedProperty(ColObj, IsPipeArrow, "is-pipe-arrow", true, false);
			eVSMNVUHideShow.AddKeyedProperty(ColObj, IsTagSeqArrow, "is-tag-seq-arrow", true, false);
			// The guid is written twice, under "guid" and "id", so both keys carry the same value.
			eVSMNVUHideShow.AddKeyedProperty(ColObj, guid, "guid", true, false);
			eVSMNVUHideShow.AddKeyedProperty(ColObj, guid, "id", true, false);
			Microsoft.VisualBasic.Collection ExtraPropCol = null;
			// x and y are copied only when Properties holds both; if either is missing, both are
			// written as 0.
			if (QUAVEZACollections.ItemsExist_bln(Properties, QUAVEZACollections.NewCollection_col("x", "y"), ref ExtraPropCol, false)) {
				eVSMNVUHideShow.AddKeyedProperty(ColObj, Properties["x"], "x", true, false);
				eVSMNVUHideShow.AddKeyedProperty(ColObj, Properties["y"], "y", true, false);
			}
			else {
				eVSMNVUHideShow.AddKeyedProperty(ColObj, 0, "x", true, false);
				eVSMNVUHideShow.AddKeyedProperty(ColObj, 0, "y", true, false);
			}
			eVSMNVUHideShow.AddKeyedProperty(ColObj, QuickMasterName, "type", true, false);
			eVSMNVUHideShow.AddKeyedProperty(ColObj, IsAllPaths, "is-all-paths", true, false);
			string PathList = "";
			// ShortenPathsRange turns the Paths collection into one string through the ref
			// argument, so "paths" is a string and not a list.
			tellaNorPathManager.ShortenPathsRange(Paths, ref PathList);
			eVSMNVUHideShow.AddKeyedProperty(ColObj, PathList, "paths", true, false);
			eVSMNVUHideShow.AddKeyedProperty(ColObj, new Microsoft.VisualBasic.Collection(), "nvus", true, false);
			eVSMNVUHideShow.AddKeyedProperty(ColObj, new Microsoft.VisualBasic.Collection(), "products", true, false);
			eVSMNVUHideShow.AddKeyedProperty(ColObj, new Microsoft.VisualBasic.Collection(), "product-sets", true, false);
			eVSMNVUHideShow.AddKeyedProperty(ColObj, new Microsoft.VisualBasic.Collection(), "downstream-tags", true, false);
			eVSMNVUHideShow.AddKeyedProperty(ColObj, new Microsoft.VisualBasic.Collection(), "upstream-tags", true, false);
			eVSMNVUHideShow.AddKeyedProperty(ColObj, new Microsoft.VisualBasic.Collection(), "downstream-arrow-rows", true, false);
			eVSMNVUHideShow.AddKeyedProperty(ColObj, new Microsoft.VisualBasic.Collection(), "upstream-arrow-rows", true, false);
			eVSMNVUHideShow.AddKeyedProperty(ColObj, new Microsoft.VisualBasic.Collection(), "downstream-pipe-rows", true, false);
			eVSMNVUHideShow.AddKeyedProperty(ColObj, new Microsoft.VisualBasic.Collection(), "upstream-pipe-rows", true, false);
			eVSMNVUHideShow.AddKeyedProperty(ColObj, new Microsoft.VisualBasic.Collection(), "downstream-pipe-tags", true, false);
			eVSMNVUHideShow.AddKeyedProperty(ColObj, new Microsoft.VisualBasic.Collection(), "upstream-pipe-tags", true, false);
			eVSMNVUHideShow.AddKeyedProperty(ColObj, new Microsoft.VisualBasic.Collection(), "properties", true, false);
			((dynamic)ColObj["nvus"]).Add(new Microsoft.VisualBasic.Collection(), "keys");
			((dynamic)ColObj["products"]).Add(new Microsoft.VisualBasic.Collection(), "keys");
			((dynamic)ColObj["product-sets"]).Add(new Microsoft.VisualBasic.Collection(), "keys");
			((dynamic)ColObj["downstream-tags"]).Add(new Microsoft.VisualBasic.Collection(), "keys");
			((dynamic)ColObj["upstream-tags"]).Add(new Microsoft.VisualBasic.Collection(), "keys");
			((dynamic)ColObj["downstream-arrow-rows"]).Add(new Microsoft.VisualBasic.Collection(), "keys");
			((dynamic)ColObj["upstream-arrow-rows"]).Add(new Microsoft.VisualBasic.Collection(), "keys");
			((dynamic)ColObj["downstream-pipe-rows"]).Add(new Microsoft.VisualBasic.Collection(), "keys");
			((dynamic)ColObj["upstream-pipe-rows"]).Add(new Microsoft.VisualBasic.Collection(), "keys");
			((dynamic)ColObj["downstream-pipe-tags"]).Add(new Microsoft.VisualBasic.Collection(), "keys");
			((dynamic)ColObj["upstream-pipe-tags"]).Add(new Microsoft.VisualBasic.Collection(), "keys");
			Microsoft.VisualBasic.Collection ProductEntry = null;
			clseNVU Nvu = null;
			Microsoft.VisualBasic.Collection NVUCol = default;
			// Parent.ProductData must hold "products" and "groups", each enumerating keyed
			// collections with an "id" entry.
			foreach (object productItem in (IEnumerable)Parent.ProductData["products"]) {
				ProductEntry = (Microsoft.VisualBasic.Collection)productItem;
				if (DoesProductGoThroughCenter_bln(Conversions.ToString(ProductEntry["id"]))) {
					eVSMNVUHideShow.AddKeyedProperty((Microsoft.VisualBasic.Collection)ColObj["products"], ProductEntry["id"], Conversions.ToString(ProductEntry["id"]), true, true);
				}
			}
			foreach (object groupItem in (IEnumerable)Parent.ProductData["groups"]) {
				ProductEntry = (Microsoft.VisualBasic.Collection)groupItem;
				if (DoesProductGoThroughCenter_bln(Conversions.ToString(ProductEntry["id"]))) {
					eVSMNVUHideShow.AddKeyedProperty((Microsoft.VisualBasic.Collection)ColObj["product-sets"], ProductEntry["id"], Conversions.ToString(ProductEntry["id"]), true, true);
				}
			}
			((dynamic)ColObj["properties"]).Add(new Microsoft.VisualBasic.Collection(), "keys");
			QUAVEZACollections.PutCollectionItemsInAnotherCollection(DownstreamTags, (Microsoft.VisualBasic.Collection)ColObj["downstream-tags"], "TagText", false, true, false);
			QUAVEZACollections.PutCollectionItemsInAnotherCollection(UpstreamTags, (Microsoft.VisualBasic.Collection)ColObj["upstream-tags"], "TagText", false, true, false);
			QUAVEZACollections.PutCollectionItemsInAnotherCollection(DownstreamArrowRows, (Microsoft.VisualBasic.Collection)ColObj["downstream-arrow-rows"], "TagText", false, true, false);
			QUAVEZACollections.PutCollectionItemsInAnotherCollection(UpstreamArrowRows, (Microsoft.VisualBasic.Collection)ColObj["upstream-arrow-rows"], "TagText", false, true, false);
			QUAVEZACollections.PutCollectionItemsInAnotherCollection(DownstreamPipeRows, (Microsoft.VisualBasic.Collection)ColObj["downstream-pipe-rows"], "TagText", false, true, false);
			QUAVEZACollections.PutCollectionItemsInAnotherCollection(UpstreamPipeRows, (Microsoft.VisualBasic.Collection)ColObj["upstream-pipe-rows"], "TagText", false, true, false);
			QUAVEZACollections.PutCollectionItemsInAnotherCollection(DownstreamPipeTags, (Microsoft.VisualBasic.Collection)ColObj["downstream-pipe-tags"], "TagText", false, true, false);
			QUAVEZACollections.PutCollectionItemsInAnotherCollection(UpstreamPipeTags, (Microsoft.VisualBasic.Collection)ColObj["upstream-pipe-tags"], "TagText", false, true, false);
			Nvu = null;
			NVUCol = null;
			// Each NVU writes itself into a fresh collection and is stored under its own "name"
			// entry, so Nvu.MakeJSONCol has to set "name".
			foreach (clseNVU Nvu2 in (IEnumerable)Data) {
				Nvu = Nvu2;
				NVUCol = new Microsoft.VisualBasic.Collection();
				Nvu.MakeJSONCol(NVUCol, UseCalcValues);
				// With SetNodeType, "nodetype" and "id" are added after the NVU has written its
				// own fields.
				if (SetNodeType) {
					eVSMNVUHideShow.AddKeyedProperty(NVUCol, "nvu", "nodetype", true, false);
					eVSMNVUHideShow.AddKeyedProperty(NVUCol, Nvu.ID(false), "id", true, false);
				}
				eVSMNVUHideShow.AddKeyedProperty((Microsoft.VisualBasic.Collection)ColObj["nvus"], NVUCol, Conversions.ToString(NVUCol["name"]), true, false);
			}

			object KeyName = null;
			// Properties["keys"] lists the property names; without it no properties are exported.
			if (QUAVEZACollections.ItemExist_bln(Properties, "keys")) {
				foreach (object KeyName3 in (IEnumerable)Properties["keys"]) {
					KeyName = KeyName3;
					// Only values whose VB type name is String, Long or Double are copied. An
					// Int32 reports "Integer" and a bool reports "Boolean", so both are skipped,
					// as are nested collections.
					if (Operators.CompareString(Information.TypeName(Properties[KeyName]), "String", true) == 0 || Operators.CompareString(Information.TypeName(Properties[KeyName]), "Long", true) == 0 || Operators.CompareString(Information.TypeName(Properties[KeyName]), "Double", true) == 0) {
						eVSMNVUHideShow.AddKeyedProperty((Microsoft.VisualBasic.Collection)ColObj["properties"], Properties[KeyName], Conversions.ToString(KeyName), true, false);
					}
					else {
					}
				}
			}
			Nvu = null;
			NVUCol = null;
			ProductEntry = null;
			return false;
		}
		
		/// <summary>
		/// Calls FillSystemVar on every NVU in Data whose name is a system name. Always returns
		/// false.
		/// </summary>
		public bool FillSystemVars()
		{
			{
				clseNVU Nvu = null;
				var forEndSwapVarNvu = Data;
				for (int uppForEndVarNvu = forEndSwapVarNvu.Count, forEndVarNvu = 1; forEndVarNvu <= uppForEndVarNvu; forEndVarNvu++)
				{
					Nvu = (clseNVU)(forEndSwapVarNvu[forEndVarNvu]);
					// Only NVUs whose name is one of eVSMCalc.SystemNames() get a system
					// value.
					if (QUAVEZACollections.ItemExist_bln(eVSMCalc.SystemNames(), Nvu.Name))
					{
						Nvu.FillSystemVar();
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// For a pipe arrow the answer comes from the first downstream pipe tag, so
		/// DownstreamPipeTags must hold a tag with this method. If the product has no entry in
		/// Parent.ProductPaths, its "main set" is tried instead; if neither has one, the result is
		/// false.
		/// </summary>
		public bool DoesProductGoThroughCenter_bln(string Product)
		{
			bool functionReturnValue = false;
			if (IsPipeArrow) {
				functionReturnValue = Conversions.ToBoolean(((dynamic)DownstreamPipeTags[1]).DoesProductGoThroughCenter_bln(Product));
				return functionReturnValue;
			}
			if (!QUAVEZACollections.ItemExist_bln(Parent.ProductPaths, Product)) {
				if (QUAVEZACollections.ItemExist_bln((Microsoft.VisualBasic.Collection)Parent.ProductData["products"], Product)) {
					var Product2 = "";
					Product2 = Conversions.ToString(((Microsoft.VisualBasic.Collection)((Microsoft.VisualBasic.Collection)Parent.ProductData["products"])[Product])["main set"]);
					if (QUAVEZACollections.ItemExist_bln(Parent.ProductPaths, Product2)) {
						Product = Product2;
					}
				}
			}
			if (!QUAVEZACollections.ItemExist_bln(Parent.ProductPaths, Product)) {
				return functionReturnValue;
			}
			Microsoft.VisualBasic.Collection PathCol = null;
			bool bOnPath = false;
			PathCol = new Microsoft.VisualBasic.Collection();
			PathCol = (Microsoft.VisualBasic.Collection)Parent.ProductPaths[Product];
			bOnPath = false;
			// A tag is on the product's route if it shares any of the product's paths, or if it
			// covers all paths and is not a calc arrow. Example: IsAllPaths true and IsCalcArrow
			// false gives true whatever the paths are.
			bOnPath = IsOnAPath_bln(PathCol) || (IsAllPaths && !IsCalcArrow);
			// A calc arrow with no row shape that matched by path must also list the product in
			// ProductIDs.
			if (bOnPath && !IsAllPaths && IsCalcArrow && IsARowShp == null) {
				bOnPath = QUAVEZACollections.ItemExist_bln(ProductIDs, Product);
			}
			functionReturnValue = bOnPath;
			return functionReturnValue;
		}

		/// <summary>
		/// Lets every NVU release itself before Data is dropped; the loop must come first because
		/// it reads Data. Later calls that read the nulled fields throw NullReferenceException.
		/// Always returns false.
		/// </summary>
		public bool Deallocate()
		{
			foreach (clseNVU Nvu in (IEnumerable)Data)
			{
				QUAVEZAWindowUtils.CallDeallocate(Nvu);
			}
			IsARowShp = null;
			m_objTagShp = null;
			Data = null;
			m_objTagShp = null;
			Parent = null;
			Paths = null;
			UpstreamTags = null;
			DownstreamTags = null;
			UpstreamArrowRows = null;
			DownstreamArrowRows = null;
			UpstreamPipeTags = null;
			DownstreamPipeTags = null;
			UpstreamPipeTags = null;
			DownstreamPipeTags = null;
			QuickMaster = null;
			AddonMasters = null;
			LayerMemberships = null;
			Properties = null;
			GlueParents = null;
			GlueChildren = null;
			return false;
		}
		
		/// <summary>
		/// Adds to the arrow's existing Paths, without clearing them, from the paths of its
		/// upstream and downstream tags. Both ends come from UpstreamTags/DownstreamTags, or from
		/// the pipe lists if there are no upstream tags, so the matching downstream list needs an
		/// item. With no upstream tags of either kind, nothing changes.
		/// </summary>
		public bool PopulatePathsForArrow()
		{
			clseTag Tag1 = null;
			clseTag Tag2 = null;
			Microsoft.VisualBasic.Collection Paths1 = null;
			Microsoft.VisualBasic.Collection Paths2 = null;
			if (UpstreamTags.Count == 0 && UpstreamPipeTags.Count == 0) {
			}
			else {
				Tag1 = null;
				Tag2 = null;
				if (UpstreamTags.Count > 0) {
					Tag1 = (clseTag)UpstreamTags[1];
					Tag2 = (clseTag)DownstreamTags[1];
				}
				else {
					Tag1 = (clseTag)UpstreamPipeTags[1];
					Tag2 = (clseTag)DownstreamPipeTags[1];
				}
				Paths1 = new Microsoft.VisualBasic.Collection();
				Paths2 = new Microsoft.VisualBasic.Collection();
				QUAVEZACollections.PutCollectionItemsInAnotherCollection(Tag1.Paths, Paths1, "item", true, false, false);
				QUAVEZACollections.PutCollectionItemsInAnotherCollection(Tag2.Paths, Paths2, "item", true, false, false);
				// A tag that covers all paths is marked by adding "all" to its copied list, so the
				// checks below only need to look at the two lists.
				if (Tag1.IsAllPaths) {
					QUAVEZACollections.AddItemToCollection(Paths1, "all", "all", false, false);
				}
				if (Tag2.IsAllPaths) {
					QUAVEZACollections.AddItemToCollection(Paths2, "all", "all", false, false);
				}
				if (QUAVEZACollections.ItemExist_bln(Paths1, "all") || QUAVEZACollections.ItemExist_bln(Paths2, "all")) {
					// When both ends cover all paths, the arrow gets the union of their explicit
					// paths, without the "all" marker and without duplicates.
					if (QUAVEZACollections.ItemExist_bln(Paths1, "all") && QUAVEZACollections.ItemExist_bln(Paths2, "all")) {
						foreach (object ShpX in Paths1) {
							if (Operators.CompareString(Conversions.ToString(ShpX), "all", true) != 0) {
								if (!QUAVEZACollections.ItemExist_bln(Paths, ShpX)) {
									Paths.Add(ShpX, Conversions.ToString(ShpX), null, null);
								}
							}
						}
						foreach (object ShpX in Paths2) {
							if (Operators.CompareString(Conversions.ToString(ShpX), "all", true) != 0) {
								if (!QUAVEZACollections.ItemExist_bln(Paths, ShpX)) {
									Paths.Add(ShpX, Conversions.ToString(ShpX), null, null);
								}
							}
						}
					}
					else if (QUAVEZACollections.ItemExist_bln(Paths1, "all")) {
						foreach (object ShpX in Paths2) {
							if (Operators.CompareString(Conversions.ToString(ShpX), "all", true) != 0) {
								if (!QUAVEZACollections.ItemExist_bln(Paths, ShpX)) {
									Paths.Add(ShpX, Conversions.ToString(ShpX), null, null);
								}
							}
						}
					}
					else {
						foreach (object ShpX in Paths1) {
							if (Operators.CompareString(Conversions.ToString(ShpX), "all", true) != 0) {
								if (!QUAVEZACollections.ItemExist_bln(Paths, ShpX)) {
									Paths.Add(ShpX, Conversions.ToString(ShpX), null, null);
								}
							}
						}
					}
				}
				else {
					// When neither end covers all paths, the arrow gets the intersection. Example:
					// Paths1 {1, 2, 3} and Paths2 {2, 3, 4} adds 2 and 3, with no key.
					foreach (object ShpX in Paths1) {
						if (QUAVEZACollections.ItemExist_bln(Paths2, Conversions.ToString(ShpX)) || QUAVEZACollections.ItemExist_bln(Paths2, "all")) {
							Paths.Add(ShpX, null, null, null);
						}
					}
				}
			}
			Paths2 = null;
			Paths1 = null;
			Tag2 = null;
			Tag1 = null;
			return false;
		}
		/// <summary>
		/// Returns the Value of the NVU stored under VarName in Data, or an empty string if there
		/// is none.
		/// </summary>
		public string GetNVUValue_str(string VarName)
		{
			string functionReturnValue = "";
            functionReturnValue = "";
			clseNVU tmpNVU = null;
			if (QUAVEZACollections.ItemExist_bln(Data, VarName)) {
				tmpNVU = (clseNVU)Data[VarName];
				string tmpValue = "";
				tmpValue = tmpNVU.Value;
				functionReturnValue = tmpValue;
			}
			return functionReturnValue;
		}
		/// <summary>
		/// Returns the match through NVU, or null when Data has no item under Name. The bool result
		/// is always false.
		/// </summary>
		public bool GetNVUByName(string Name, ref clseNVU NVU)
		{
			if (QUAVEZACollections.ItemExist_bln(Data, Name)) {
				NVU = (clseNVU)Data[Name];
			}
			else {
				NVU = null;
			}
			return false;
		}

		/// <summary>
		/// Gathers the paths of every upstream and downstream tag into PathCol, using each path's
		/// string as both item and key.
		/// </summary>
		public bool GetActualPathsFromArrows(Collection PathCol)
		{
			Collection ColX = null;
			clseTag TagX = null;
			ColX = new Collection();
			QUAVEZACollections.PutCollectionItemsInAnotherCollection(UpstreamTags, ColX, "", false, false, false);
			QUAVEZACollections.PutCollectionItemsInAnotherCollection(DownstreamTags, ColX, "", false, false, false);
			foreach (clseTag TagX_2 in ColX)
			{
				TagX = TagX_2;
				foreach (object PathShpX in TagX.Paths)
				{
					QUAVEZACollections.AddItemToCollection(PathCol, Conversions.ToString(PathShpX), Conversions.ToString(PathShpX), false, false);
				}
			}
			TagX = null;
			ColX = null;
			return false;
		}

		/// <summary>
		/// Returns true at the first path in PathCol that passes IsOnPath_bln; an empty PathCol
		/// gives false. Because no list is passed, a tag with IsAllPaths true matches any non-empty
		/// PathCol.
		/// </summary>
		public bool IsOnAPath_bln(Microsoft.VisualBasic.Collection PathCol)
		{
			bool functionReturnValue = false;

			functionReturnValue = false;
			foreach (object PathShp in PathCol)
			{
				if (IsOnPath_bln(Conversions.ToString(PathShp)))
				{
					functionReturnValue = true;
					return functionReturnValue;
				}
			}

			return functionReturnValue;
		}

		/// <summary>
		/// With no PathsToCheck, "all" matches in any case and IsAllPaths makes every PathID match;
		/// then PathID is compared with the tag's own Paths. With an explicit list, only the exact
		/// string "all" matches at once and IsAllPaths is ignored. The list comparison is
		/// case-sensitive.
		/// </summary>
		public bool IsOnPath_bln(string PathID, Microsoft.VisualBasic.Collection PathsToCheck = null)
		{
			bool functionReturnValue = false;
			functionReturnValue = false;

			if (PathsToCheck == null)
			{
				if (string.Compare(PathID, "all", true) == 0 || IsAllPaths)
				{
					functionReturnValue = true;
					return functionReturnValue;
				}
			}
			else
			{
				if (string.Compare(PathID, "all", false) == 0)
				{
					functionReturnValue = true;
					return functionReturnValue;
				}
			}

			if (PathsToCheck == null)
			{
				PathsToCheck = Paths;
			}

			foreach (object PathShpX in PathsToCheck)
			{
				if (string.Compare(Conversions.ToString(PathShpX), PathID, false) == 0)
				{
					functionReturnValue = true;
					return functionReturnValue;
				}
			}

			return functionReturnValue;
		}

		/// <summary>
		/// Rebuilds Paths for an arrow from Parent.PathsFromAutoPath. A route's number is its
		/// 1-based position there, and it is recorded when the upstream tag is followed directly by
		/// the downstream tag. The return value is always false.
		/// </summary>
		public bool PopulatePathsForArrow2()
		{
			bool functionReturnValue = false;

			clseTag Tag1 = null;
			clseTag Tag2 = null;
			int PathNum = 0;

			if (UpstreamTags.Count == 0 && UpstreamPipeTags.Count == 0)
			{
			}
			else
			{
				Paths = new Microsoft.VisualBasic.Collection();

				if (UpstreamTags.Count > 0)
				{
					Tag1 = (clseTag)UpstreamTags[1];
					Tag2 = (clseTag)DownstreamTags[1];
				}
				else
				{
					Tag1 = (clseTag)UpstreamPipeTags[1];
					Tag2 = (clseTag)DownstreamPipeTags[1];
				}

				foreach (Microsoft.VisualBasic.Collection RouteCol in Parent.PathsFromAutoPath)
				{
					// The counter rises for every route, even one that does not match, so numbers
					// stay aligned with route positions. Example: only the third route has Tag1
					// then Tag2, so Paths becomes {"3"}.
					PathNum++;
					if (QUAVEZACollections.ItemExist_bln(RouteCol, Tag1.TagText) && QUAVEZACollections.ItemExist_bln(RouteCol, Tag2.TagText))
					{
						for (int RouteIndex = 2; RouteIndex <= RouteCol.Count; RouteIndex++)
						{
							// Items are compared with the tag objects themselves, one pair of
							// neighbours at a time, starting from the pair (1, 2).
							if (RouteCol[RouteIndex - 1].Equals(Tag1) && RouteCol[RouteIndex].Equals(Tag2))
							{
								QUAVEZACollections.AddItemToCollection(Paths, Conversions.ToString(PathNum), Conversions.ToString(PathNum), false, false);
							}
						}
					}
				}

				// When the arrow lies on every route, it is flagged as covering all paths. Nothing
				// here sets the flag back to false.
				if (Paths.Count == Parent.PathsFromAutoPath.Count)
				{
					IsAllPaths = true;
				}
			}
			return functionReturnValue;
		}
		/// <summary>
		/// PassedValidation is the AND of every NVU's Validate_bln and is true when Data is empty.
		/// Because &amp;&amp; short-circuits, NVUs after the first failure are not validated. The
		/// loop also stops after any NVU that leaves Bill.g_bRunOK false. Always returns false.
		/// </summary>
		public bool ValidateData(ref bool PassedValidation)
		{

			PassedValidation = true;
			{
				clseNVU Nvu = null;
				var forEndSwapVarNvu = Data;
				for (int uppForEndVarNvu = forEndSwapVarNvu.Count, forEndVarNvu = 1; forEndVarNvu <= uppForEndVarNvu; forEndVarNvu++)
				{
					Nvu = (clseNVU)(forEndSwapVarNvu[forEndVarNvu]);
					PassedValidation = PassedValidation && Nvu.Validate_bln();
					if (!Bill.g_bRunOK)
					{
						break;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Evaluates EqnStr on a temporary NVU marked "is-dummy" that belongs to this tag, then
		/// releases it. On an empty parse the error is "No Equation"; on a parse error the parser's
		/// message stays. In both cases the result is 0, the expression is empty and IsText keeps
		/// its incoming value. Always returns false.
		/// </summary>
		public bool EvaluateEquationStr(ref string EqnStr, ref Microsoft.VisualBasic.Collection EquationCol, ref string EquationExpression, ref double EquationResult, ref string EqnError, ref bool IsText)
		{
			bool functionReturnValue = false;
			EquationExpression = "";
			EquationResult = 0;
			clseNVU Nvu = new clseNVU();
			Nvu.Parent = this;
			Nvu.NameObj = new clseName();
			eVSMNVUHideShow.AddKeyedProperty(Nvu.Properties, true, "is-dummy", true, false);
			EquationCol = new Microsoft.VisualBasic.Collection();
			// Parsing uses the parent map's NUMCurrSet and fills EquationCol, which the caller
			// gets back through the ref argument.
			Bill.bParseStringToCol(ref EqnStr, ref EqnError, EquationCol, Parent.NUMCurrSet, true, "");
			if (EquationCol.Count == 0)
			{
				EqnError = "No Equation";
				return functionReturnValue;
			}
			if (EqnError != "")
			{
				return functionReturnValue;
			}

			bool OutVar = false;
			Nvu.ApplyEquation(EquationCol, ref OutVar);
			Nvu.Calculate(false);
			EquationResult = Nvu.CalculatedValue;
			if (QUAVEZACollections.ItemExist_bln(Nvu.Properties, "equation-string"))
			{
				EquationExpression = Conversions.ToString(Nvu.Properties["equation-string"]);
			}
			else
			{
				EquationExpression = "";
			}
			EqnError = Nvu.CalculationError;
			IsText = Nvu.IsStringCalculation;
			// The temporary NVU is released and detached from this tag, so it does not keep a
			// reference to it.
			QUAVEZAWindowUtils.CallDeallocate(Nvu);
			Nvu.Parent = null;
			Nvu.NameObj = null;
			return functionReturnValue;
		}

		/// <summary>
		/// Makes a copy of the tag under NewParent and adds it to NewParent.Tags keyed by TagText;
		/// Collection.Add throws if that key already exists. NVUs are rebuilt through
		/// NewParent.NewNVU with their distribution, and paths are copied with string keys. Links
		/// to neighbours, Properties, guid and QuickMaster are not copied.
		/// </summary>
		public clseTag DuplicateTag(clseMap NewParent)
		{
			clseTag TagX = new clseTag();
			TagX.TagText = TagText;
			TagX.IsARowText = IsARowText;
			TagX.Parent = NewParent;
			TagX.IsAllPaths = IsAllPaths;
			NewParent.Tags.Add(TagX, TagX.TagText);
			for (int NVUInt = 1; NVUInt <= Data.Count; NVUInt++)
			{
				clseNVU NVUX = (clseNVU)Data[NVUInt];
				clseNVU NewNVU = null;
				NewParent.NewNVU(NVUX.Name, NVUX.Value, NVUX.Unit, NVUX.DUnit, TagX, ref NewNVU);
				NewNVU.Distribution = NVUX.Distribution;
			}

			for (int PathInt = 1; PathInt <= Paths.Count; PathInt++)
			{
				// The (string) cast needs every item in Paths to be a string.
				TagX.Paths.Add(Paths[PathInt], (string)Paths[PathInt], null, null);
			}

			TagX.IsPipeArrow = IsPipeArrow;
			TagX.IsTagSeqArrow = IsTagSeqArrow;
			TagX.IsCalcArrow = IsCalcArrow;
			return TagX;
		}
		/// <summary>
		/// Reads QuickMaster.Name only while the cached name is empty. An exception while reading
		/// leaves it empty, so the read is tried again on the next get. The setter replaces the
		/// cache directly.
		/// </summary>
		public string QuickMasterName {
			get {
				if (m_sQuickMasterName == "") {
					if (QuickMaster != null) {
						try {
							m_sQuickMasterName = QuickMaster.Name;
						}
						catch {
						}
					}
				}
				return m_sQuickMasterName;
			}
			set {
				m_sQuickMasterName = value;
			}
		}

		private bool _disposed = false;
		public string TagText = "";
		public string Name = "";
		public string UserGivenName = "";
		public object IsARowShp = null;
		public object PathShp = null;
		public bool PathShpIsFilter = false;
		public Microsoft.VisualBasic.Collection AutoPathTrace = new Microsoft.VisualBasic.Collection();
		public object PathTraceShp = null;
		public Microsoft.VisualBasic.Collection PathLinkShps = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection PathLinks = new Microsoft.VisualBasic.Collection();
		public string IsARowText = "";
		/// <summary>
		/// NVUs keyed by name, which is how GetNVUValue_str and GetNVUByName find them.
		/// </summary>
		public Microsoft.VisualBasic.Collection Data = new Microsoft.VisualBasic.Collection();
		private object m_objTagShp = null;
		public string guid = "";
		public clseMap Parent = null;
		/// <summary>
		/// Path IDs as strings; PopulatePathsForArrow2 stores route numbers such as "3".
		/// </summary>
		public Microsoft.VisualBasic.Collection Paths = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection Routes = new Microsoft.VisualBasic.Collection();
		/// <summary>
		/// Marks the tag as lying on every path; IsOnPath_bln and DoesProductGoThroughCenter_bln
		/// treat it as a match for any path.
		/// </summary>
		public bool IsAllPaths = false;
		public Microsoft.VisualBasic.Collection Gadgets = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection GadgetsH = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection OtherGluedOnShapes = new Microsoft.VisualBasic.Collection();
		public bool Off = false;
		public clseNVULog TraceLog = new clseNVULog();
		public Microsoft.VisualBasic.Collection GlueChildren = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection GlueParents = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection AllGluedOnShps = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection ProductIDs = new Microsoft.VisualBasic.Collection();
		public bool IsTagSeqArrow = false;
		public bool IsPipeArrow = false;
		public Microsoft.VisualBasic.Collection UpstreamTags = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection DownstreamTags = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection UpstreamArrowShps = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection DownstreamArrowShps = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection UpstreamArrowRows = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection DownstreamArrowRows = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection UpstreamPipeTags = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection DownstreamPipeTags = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection UpstreamPipeShps = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection DownstreamPipeShps = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection UpstreamPipeRows = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection DownstreamPipeRows = new Microsoft.VisualBasic.Collection();
		public clseQuickMaster QuickMaster = null;
		private string m_sQuickMasterName = "";
		public Microsoft.VisualBasic.Collection AddonMasters = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection LayerMemberships = new Microsoft.VisualBasic.Collection();
		public bool IsCalcArrow = false;
		public Microsoft.VisualBasic.Collection DataTargets = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection DataSources = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection HiddenNVUData = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection HiddenUnusedNVUData = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection HiddenNVUDataOrig = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection HiddenNVUDataUnparsed = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection HiddenNVUDataRowNames = new Microsoft.VisualBasic.Collection();
		public bool NeedUpdateHiddenData = false;
		public int Row = 0;
		public Microsoft.VisualBasic.Collection ProductRows = new Microsoft.VisualBasic.Collection();
		public Microsoft.VisualBasic.Collection Properties = new Microsoft.VisualBasic.Collection();

		public clseTag()
		{
			Class_Initialize();
		}

		/// <summary>
		/// OtherGluedOnShapes starts with a "keys" sub-collection, as the lists in MakeJSONCol do.
		/// </summary>
		private void Class_Initialize()
		{
			OtherGluedOnShapes = new Microsoft.VisualBasic.Collection();
			OtherGluedOnShapes.Add(new Microsoft.VisualBasic.Collection(), "keys");
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Runs only once because of _disposed. Class_Terminate clears fewer fields than Deallocate
		/// and does not release the NVUs.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed) {
				return;
			}
			if (disposing) {
				Class_Terminate();
			}
			_disposed = true;
		}

		private void Class_Terminate()
		{
			m_objTagShp = null;
			IsARowShp = null;
			Data = null;
			Parent = null;
			Paths = null;
			UpstreamTags = null;
			DownstreamTags = null;
		}
	}
}
