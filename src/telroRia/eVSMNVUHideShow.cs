using System;
using System.Collections;
using System.Runtime.InteropServices;
using MSXML2;
using Microsoft.VisualBasic;
using MigrationSupport;

namespace telroRia
{
	public static class eVSMNVUHideShow
	{
		//Copy a collection and especially subcollections in which JSON correct empty keyed collections are made, also, objects are copied by reference. Overridable with option CopySubObjects
		public static bool CopyKeyedCollection(Collection Col, Collection Copy, [Optional, DefaultParameterValue(false)] bool KillKeySets, [Optional, DefaultParameterValue(true)] bool CopySubCols, [Optional, DefaultParameterValue(true)] bool CopySubObjects, [Optional] Collection SwapObjectsWithPropHash)
		{
			bool CopyKeyedCollection = false;
			if (Col == null)
			{
				return false;
			}
			else if (Col.Count == 0)
			{
				return false;
			}

			if (!QUAVEZACollections.ItemExist_bln(Copy, "keys"))
			{
				Copy.Add(new Collection(), "keys");
			}
			string key = "";
			Collection innerCol = null;
			Collection innerColCopy = null;
			foreach (string key_key in ((IEnumerable)Col["keys"]))
			{
				key = key_key;
				if (QUAVEZACollections.ItemExist_bln(Col, key))
				{
					if (!(Col[key] is Collection))
					{
						if (!Utils.IsObject(Col[key]))
						{
							eVSMNVUHideShow.AddKeyedProperty(Copy, Col[key], SystemExtensions.ToStr(key), true, true);
						}
						else
						{
							// An object whose key is in SwapObjectsWithPropHash is replaced by the
							// value of the property named there. Other objects are copied by
							// reference only when CopySubObjects is set.
							if (QUAVEZACollections.ItemExist_bln(SwapObjectsWithPropHash, key))
							{
								eVSMNVUHideShow.AddKeyedProperty(Copy, Utils.CallByName(Col[key], SystemExtensions.ToStr(SwapObjectsWithPropHash[key]), Utils.CallType.Get, new object[0]), SystemExtensions.ToStr(key), true, false);
							}
							else if (CopySubObjects)
							{
								eVSMNVUHideShow.AddKeyedProperty(Copy, Col[key], SystemExtensions.ToStr(key), true, true);
							}
						}
					}
					else if (CopySubCols)
					{
						innerCol = (Collection)Col[key];
						innerColCopy = new Collection();
						// A sub collection without a proper "keys" collection is copied item by
						// item. This still produces an entry, so an empty one comes out as "key":
						// {}.
						if (QUAVEZACollections.ItemExist_bln(innerCol, "keys"))
						{
							if (innerCol["keys"] is Collection)
							{
								eVSMNVUHideShow.CopyKeyedCollection(innerCol, innerColCopy, false, true, true);
							}
							else
							{ //No keys set so number... has to become "key": {}
								QUAVEZACollections.PutCollectionItemsInAnotherCollection(innerCol, innerColCopy, "", false, false, false);
							}
						}
						else
						{
							QUAVEZACollections.PutCollectionItemsInAnotherCollection(innerCol, innerColCopy, "", false, false, false);
						}
						// The key "keys" is added the established way, so it is not listed in the
						// copy's own key set again.
						eVSMNVUHideShow.AddKeyedProperty(Copy, innerColCopy, SystemExtensions.ToStr(key), true, string.Compare(key, "keys", true) != 0);
					}
				}
			}
			if (KillKeySets)
			{
				eVSMNVUHideShow.ClearKeySetsFromCollection(Copy, true);
			}

			innerCol = null;
			innerColCopy = null;

			return CopyKeyedCollection;
		}

		//Function to import an XML doc into a keyed collection 
		public static bool GetKeyedCollectionFromXML(DOMDocument XMLDoc, ref Collection ColObj)
		{
			ColObj = new Collection();
			// Only elements are read; a declaration, comment or processing instruction is passed over.
			foreach (IXMLDOMNode childNode in XMLDoc.childNodes)
			{
				if (childNode is IXMLDOMElement childElement)
					XMLNodeToCol(childElement, ref ColObj);
			}

			return false;
		}

		public static string GetAttributeText(IXMLDOMElement FromNode, string AttrName)
		{
			// Through MSXML a missing attribute gives DBNull rather than null, so both cases give
			// an empty string.
			object TryAttribute = FromNode.getAttribute(AttrName);
			if (TryAttribute != null)
			{
				Type TypeOfAttr = TryAttribute.GetType();
				if (TypeOfAttr.Name != "DBNull")
				{
					return (string)TryAttribute;
				}
			}
			return string.Empty;
		}

		//Function to convert an XML node into keyed collection Col

		public static bool XMLNodeToCol(IXMLDOMElement FromNode, ref Collection ColObj)
		{
			//So this function parses an XML dom tree into a list of keyed properties
			//Note that the format is quite ill-structured until later since it is intended to create a generic linked tree of objects easy to navigate
			bool XMLNodeToCol = false;
			Collection KeyedCol = null;
			KeyedCol = new Collection();
			string NameAttr;
			foreach (IXMLDOMNode ChildItem in FromNode.childNodes)
			{
				// A comment or processing instruction among the elements is passed over.
				if (!(ChildItem is IXMLDOMElement ChildNode))
					continue;
				bool IsText = false;
				IsText = false;
				// An element whose only child is a text node is treated as a value, not as a
				// nested object.
				if (ChildNode.childNodes.length == 1)
				{
					if (SystemExtensions.LCase((string)(ChildNode.childNodes[0].nodeName)) == SystemExtensions.LCase("#text"))
					{
						IsText = true;
					}
				}
				if (ChildNode.childNodes.length > 0 && !IsText)
				{
					eVSMNVUHideShow.XMLNodeToCol(ChildNode, ref KeyedCol);
				}
				else
				{

					// Elements named "...-item" become list entries keyed by their own value. This
					// mirrors the "-item" elements written by SerializeCollectionToNode.
					if (SystemExtensions.LikeInsensitive((string)(ChildNode.nodeName), "*-item"))
					{
						if (ChildNode.attributes.length > 0)
						{
							foreach (IXMLDOMAttribute CNAttr in ChildNode.attributes)
							{
								QUAVEZACollections.AddItemToCollection(KeyedCol, CNAttr.value, SystemExtensions.ToStr(CNAttr.value));
							}
						}
						else if (IsText)
						{
							QUAVEZACollections.AddItemToCollection(KeyedCol, ChildNode.text, ChildNode.text, false, false);
						}
					}
					else
					{
						AddKeyedProperty(KeyedCol, ChildNode.text, ChildNode.nodeName);
						//NOTE THIS is how you add the parent node name to the node's properties REMEMBER regarding XML the structure need not be consistent!! and nodes attributes can include a name and can be in parentheses
						foreach (IXMLDOMAttribute CNAttr in ChildNode.attributes)
						{
							AddKeyedProperty(KeyedCol, CNAttr.value, ChildNode.nodeName + "-" + CNAttr.name);
						}
					}

				}
			}

			foreach (IXMLDOMAttribute MNAttr in FromNode.attributes)
			{
				AddKeyedProperty(ColObj, MNAttr.value, MNAttr.name);
			}
			// The name attribute keys the child collection first, then id, then the element name.
			// Sibling elements with the same name and no name or id overwrite one another.
			NameAttr = GetAttributeText(FromNode, "name");
			//This does two things - we know that the name attribute converted will be two things identical while many attributes are not and also we don't want the parent name used
			if (NameAttr != string.Empty)
			{
				AddKeyedProperty(ColObj, KeyedCol, NameAttr);
			}
			else if (GetAttributeText(FromNode, "id") != string.Empty)
			{
				AddKeyedProperty(ColObj, KeyedCol, GetAttributeText(FromNode, "id"));
			}
			else
			{
				AddKeyedProperty(ColObj, KeyedCol, FromNode.nodeName);
			}

			return XMLNodeToCol;
		}

		//Function to set a properly ordered and keyed collection
		public static bool AddKeyedProperty(Collection Col, object Item, string Key, bool Overwrite = true, bool IsEstablishedCol = false)
		{
			if (Col == null)
			{
				Utils.RaiseGlobalException(1, string.Empty, "Collection variable not set");
			}

			// IsEstablishedCol skips all checks. Col must already hold "keys", and a duplicate key
			// makes Collection.Add raise an error.
			if (IsEstablishedCol)
			{
				Col.Add(Item, Key);
				((dynamic)(Col["keys"])).Add(Key, Key);
			}
			else
			{
				if (SystemExtensions.Exists_bln(Col, Key))
				{
					// An overwrite removes and re-adds the item, which moves it to the end of Col.
					// Its place in "keys" stays the same, and "keys" still sets the order.
					if (Overwrite)
					{
						Col.Remove(Key);
						Col.Add(Item, Key);
					}
				}
				else
				{
					Col.Add(Item, Key);
				}


				if (!SystemExtensions.Exists_bln(Col, "keys"))
				{
					Col.Add(new Collection(), "keys");
				}
				Collection ColKeys = (Collection)Col["keys"];

				if (!SystemExtensions.Exists_bln(ColKeys, Key))
				{
					ColKeys.Add(Key, Key);
				}

			}

			return true;
		}

		//Function to recursively remove keys collections from a keyed collection which is an artefact when converted from XML which works differently
		public static bool ClearKeySetsFromCollection(Collection Col, [Optional, DefaultParameterValue(false)] bool Recurse)
		{
			//This is necessary to close JSON generation cycles in which a keys set is put in a collection even though the collection would
			//be empty (recolecting a reconstructed json document.)
			bool ClearKeySetsFromCollection = false;
			Collection Col2 = null;
			if (Recurse)
			{
				// Nested collections are cleared before this level's "keys" is removed.
				foreach (object Col1 in Col)
				{
					if (SystemExtensions.LikeInsensitive(Col1.GetType().Name, "collection"))
					{
						Col2 = (Collection)Col1;
						eVSMNVUHideShow.ClearKeySetsFromCollection((Collection)Col2, true);
					}
				}
			}
			if (QUAVEZACollections.ItemExist_bln(Col, "keys"))
			{
				Col.Remove("keys");
			}
			Col2 = null;
			return ClearKeySetsFromCollection;
		}

		//Function to convert a keyed collection into a JSON document
		public static bool SerializeCollectionWithKeys(Collection Col, ref string JSONStr, [Optional, DefaultParameterValue(true)] bool IncludeSubCollections, [Optional, DefaultParameterValue(false)] bool UseJSONStandard, [Optional, DefaultParameterValue(false)] bool ClearColons, [Optional] Collection IgnoreKeys)
		{

			bool SerializeCollectionWithKeys = false;
			JSONStr = "";
			if (Col.Count == 0)
			{
				return false;
			}

			Collection Keys = null;
			if (QUAVEZACollections.ItemExist_bln(Col, "keys"))
			{
				Keys = (Collection)Col["keys"];
			}
			else
			{
				JSONStr = "";
				return false;
			}
			if (Keys.Count == 0)
			{
				return false;
				//Normally this will be the last extraction from queries at the bottom of the result hierarchy
			}
			// Slots run from 1 to Keys.Count, because i is increased before each write, so slot 0
			// stays empty. After the loop the array is cut down, and slots 1 to i are joined.
			string[] SubElmArray = new string[Keys.Count + 1];
			int i;
			i = 0;
			string CurrentStr = "";
			foreach (object key in Keys)
			{
				bool NotIgnore = false;
				NotIgnore = false;
				if (IgnoreKeys != null)
				{
					// Despite its name, NotIgnore is true when the key is in IgnoreKeys, and such
					// keys are left out.
					NotIgnore = QUAVEZACollections.ItemExist_bln(IgnoreKeys, key);
				}
				if (!NotIgnore)
				{
					if (!SystemExtensions.LikeInsensitive((string)(Col[SystemExtensions.ToStr(key)].GetType().Name), "collection"))
					{
						i++;
						CurrentStr = QUAVEZAText.CStrSS(Col[SystemExtensions.ToStr(key)]);
						if (ClearColons)
						{
							CurrentStr = SystemExtensions.ReplaceStr(CurrentStr, ":", "", 1, -1, System.StringComparison.CurrentCulture);
						}

						eVSMNVUHideShow.EscapeStringForJSON(ref CurrentStr);
						if (!UseJSONStandard)
						{
							//the element is an item so render: name:""
							SubElmArray[i] = SystemExtensions.ToStr(key) + ":'" + CurrentStr + "'";
						}
						else
						{
							//standard JSON needs double quotes to be parsable by JSON.parse
							SubElmArray[i] = SystemExtensions.Char(34) + SystemExtensions.ToStr(key) + SystemExtensions.Char(34) + ":" + SystemExtensions.Char(34) + SystemExtensions.ReplaceStr(CurrentStr, SystemExtensions.Char(34), "\\" + SystemExtensions.Char(34), 1, -1, System.StringComparison.CurrentCulture) + SystemExtensions.Char(34);
						}
					}
					else if (IncludeSubCollections && !SystemExtensions.LikeInsensitive(SystemExtensions.ToStr(key), "keys"))
					{
						// A sub collection is written as an escaped string inside quotes. Its
						// braces become brace tokens, so the outer text holds no bare braces at
						// this level.
						eVSMNVUHideShow.SerializeCollectionWithKeys((Collection)Col[SystemExtensions.ToStr(key)], ref CurrentStr, true, false, false, IgnoreKeys);
						EscapeStringForJSON(ref CurrentStr);
						//ensure json validity with &s and such

						i++;
						if (!UseJSONStandard)
						{
							//regular type json is strict - need standard type json for decodeuri etc
							SubElmArray[i] = SystemExtensions.ToStr(key) + ":'" + CurrentStr + "'";
						}
						else
						{
							SubElmArray[i] = SystemExtensions.Char(34) + SystemExtensions.ToStr(key) + SystemExtensions.Char(34) + ":" + SystemExtensions.Char(34) + CurrentStr + SystemExtensions.Char(34);
						}


					}
				}
			}
            Array.Resize(ref SubElmArray, i + 1);
			JSONStr = "{" + string.Join(",", SubElmArray, 1, i) + "}";
			Keys = null;

			return SerializeCollectionWithKeys;
		}


		//Function to make a string JSON compatible by escaping characters
		public static bool EscapeStringForJSON(ref string Str)
		{
			bool EscapeStringForJSON = false;
			if (Str == "")
			{
				return EscapeStringForJSON;
			}
			//Use single quotes to escape strings so we don't need to use \\"s or "'"s for the object data
			Testing.EscapeChar(ref Str, "'", "&sng", true);
			Testing.EscapeChar(ref Str, "{", "&brc", false);
			Testing.EscapeChar(ref Str, "}", "&crb", false);
			Testing.EscapeChar(ref Str, "\r", "&vcr", true);
			Testing.EscapeChar(ref Str, "\n", "&vlf", true);

			return EscapeStringForJSON;
		}

		//Function to handle subparse a "brace" less JSON object by processing internal commas and subobject parenthesese and resting arrays
		public static bool ParseJSONSingleObject(string Str, Collection ObjectCol, Collection Objects)
		{
			bool ParseJSONSingleObject = false;
			Collection Arr = new Collection();
			int i = 0;
			string StrQA = "";
			string Quote = "";
			string Curr = "";
			bool StuffLeft = false;
			Collection ColHold = null;
			Collection ColKeys = null;
			// Split on commas that are outside single or double quotes. The quote characters
			// themselves are dropped and a quote of the other kind is kept as text.
			for (i = 1; i <= SystemExtensions.Len(Str); i++)
			{
				StrQA = SystemExtensions.Mid(Str, i, 1);
				if (SystemExtensions.LCase(StrQA) == SystemExtensions.LCase(",") && Quote == "")
				{
					Arr.Add(Curr);
					Curr = "";
				}
				else if (SystemExtensions.LCase(StrQA) == SystemExtensions.LCase(SystemExtensions.Char(34)) || SystemExtensions.LCase(StrQA) == SystemExtensions.LCase("'"))
				{
					if (Quote == "")
					{
						Quote = StrQA;
					}
					else if (SystemExtensions.LCase(Quote) == SystemExtensions.LCase(StrQA))
					{
						Quote = "";
						// A closing quote on the very last character adds the final part here.
						// StuffLeft then stops it from being added a second time after the loop.
						if (i == SystemExtensions.Len(Str))
						{
							StuffLeft = true; //full object intact
							Arr.Add(Curr);
						}
					}
					else
					{
						Curr = Curr + StrQA;
					}
				}
				else
				{
					Curr = Curr + StrQA;
				}
			}
            if (!StuffLeft)
            {
				Arr.Add(Curr);
			}

			foreach (string Args in (Collection)Arr)
			{
				//Decode sub parts of map itself to main one by KeyName:KeyProperties;
				string WorkingStr = "";
				WorkingStr = SystemExtensions.ToStr(Args);
				eVSMNVUHideShow.UnescapeStringFromJSON(ref WorkingStr);
				Curr = SystemExtensions.ToStr(Args);
				string[] KeyedItem;
				// A part without a colon gets an empty value. Only the text before the first colon
				// and between the first and second colons is used.
				KeyedItem = SystemExtensions.Split(WorkingStr, ":"); //JSON as a legible XML nodes equivalent so: name:{properite}
				string KeyedItemName;
				string KeyedItemVal;
				KeyedItemName = KeyedItem[0];
				KeyedItemVal = KeyedItem.Length > 1 ? KeyedItem[1] : "";
				//JSON string structure in this code help us use AddKeyedProperty to structure the collection "key" is the property
				//that is passed in the json, and the values is the value that is assigned.
				if (SystemExtensions.LikeInsensitive(SystemExtensions.ReplaceStr(WorkingStr, SystemExtensions.Char(34), "'", 1, -1, System.StringComparison.CurrentCulture), "*:{*'*"))
				{ //extended keys set object
					ColHold = new Collection();
					eVSMNVUHideShow.ParseJSONtoString(WorkingStr, ColHold);
					ObjectCol.Add(ColHold, KeyedItemName);
					QUAVEZACollections.AddItemToCollection((Collection)ObjectCol["keys"], KeyedItemName, KeyedItemName, false, false);
				}
				else if (SystemExtensions.LikeInsensitive(KeyedItemVal, "JSONobject*"))
				{
					ColHold = new Collection();
					ColKeys = new Collection();
					ColKeys.Add(new Collection(), "keys");
					if (!StrIsGUID_bln(SystemExtensions.ToStr(Objects[KeyedItemVal])))
					{
						eVSMNVUHideShow.ParseJSONSingleObject(SystemExtensions.ToStr(Objects[KeyedItemVal]), (Collection)ColKeys, Objects);
						ObjectCol.Add(ColKeys, KeyedItemName);
					}
					else
					{
						ObjectCol.Add(Objects[KeyedItemVal], KeyedItemName);
					}
					QUAVEZACollections.AddItemToCollection((Collection)ObjectCol["keys"], KeyedItemName, KeyedItemName, false, false);
				}
				else
				{
					// Parts with an empty name are skipped, so empty pieces from stray commas add
					// nothing.
					if (KeyedItemName != "")
					{
						eVSMNVUHideShow.UnescapeStringFromJSON(ref KeyedItemVal);
						ObjectCol.Add(KeyedItemVal, KeyedItemName);
						if (!QUAVEZACollections.ItemExist_bln(ObjectCol, "keys"))
						{
							ObjectCol.Add(new Collection(), "keys");
						}
						QUAVEZACollections.AddItemToCollection((Collection)ObjectCol["keys"], KeyedItemName, KeyedItemName, false, false);
					}
				}
			}

			ColHold = null;
			ColKeys = null;

			Arr = null;
			return ParseJSONSingleObject;
		}

		//Function to parse a standard JSON document into an intermediate structure with references denoting encoded strings about to parseout
		public static bool ParseJSONtoString(string Str, Collection JSONCol, [Optional, DefaultParameterValue(false)] bool IsSingleObj)
		{
			bool ParseJSONtoString = false;
			Collection SArr = new Collection();

			string QAstr = "";
			QAstr = Str;
			if (SystemExtensions.LCase(QAstr) == SystemExtensions.LCase("0"))
			{
				MOD_Test.DebugO.Assert(false);
			}
			// Innermost objects are cut out first. For each pass, find the first '}' and then the
			// last '{' before it. The text between them replaces that object with a placeholder.
			// For example, "{a:{b:1}}" stores JSONobject0="b:1" and leaves "{a:JSONobject0}". It
			// then stores JSONobject1="a:JSONobject0" and leaves "JSONobject1".
			while (SystemExtensions.InStr(Str, "{", 1, System.StringComparison.CurrentCultureIgnoreCase) > 0)
			{
				int BSJid = 0;
				if (IsSingleObj)
				{
					BSJid = SystemExtensions.InStrRev(Str, "}", -1, System.StringComparison.CurrentCulture);
				}
				else
				{
					BSJid = SystemExtensions.InStr(Str, "}", 1, System.StringComparison.CurrentCultureIgnoreCase);
				}

				//the very first end bracket encountered start below
				int jid = 0;
				jid = SystemExtensions.InStrRev(Str, "{", BSJid - 1, System.StringComparison.CurrentCulture);

				// The key is built from the count before Add, and the placeholder from the count
				// after Add minus one. Both give the same index, starting at 0.
				SArr.Add(SystemExtensions.Mid(Str, jid + 1, BSJid - jid - 1), "JSONobject" + SystemExtensions.ToStr(SArr.Count));
				Str = SystemExtensions.Left(Str, jid - 1) + "JSONobject" + SystemExtensions.ToStr(SArr.Count - 1) + SystemExtensions.Mid(Str, BSJid + 1, SystemExtensions.Len(Str) - BSJid + 1);
			}

			//JSON is represented as collection "keys" set with properites prefixed with JSONobject where applicable structure is structured
			if (!QUAVEZACollections.ItemExist_bln(JSONCol, "keys"))
			{
				JSONCol.Add(new Collection(), "keys");
			}
			// The last stored entry is always the outermost object, so parsing starts there. The
			// placeholders inside it are resolved through SArr.
			if (SArr.Count > 0)
			{
				eVSMNVUHideShow.ParseJSONSingleObject((string)(SArr[SArr.Count]), JSONCol, SArr);
			}
			SArr = null;

			return false;
		}

		//Function to assist the std JSON question when retrieving hidden Data (from dest DOM hidden with JSON query)

		public static bool QueryHiddenDataAttr(string JSONStr, string Prop, ref string Val, ref bool FoundProp)
		{
			Val = "";
			int p = 0;
			FoundProp = false;
			// The value starts just after Prop followed by colon and quote, hence the +2, and runs
			// to the next single quote. Quotes inside values are escaped as "&sng", so they do not
			// end it early.
			p = Strings.InStr(JSONStr, Prop + ":'", CompareMethod.Text);
			if (p > 0)
			{
				p = p + Prop.Length + 2;
				Val = Strings.Mid(JSONStr, p, SystemExtensions.InStr(JSONStr, "'", p, System.StringComparison.CurrentCultureIgnoreCase) - p);
				FoundProp = true;
			}

			eVSMNVUHideShow.UnescapeStringFromJSON(ref Val);
			//Remove the structure we hide with the preprocessing that results in a std JSON equi

			return false;
		}

		//Function to unescape a string from JSON by removing characters encoded

		public static bool UnescapeStringFromJSON(ref string JSONStr, [Optional, DefaultParameterValue(false)] bool LeaveDistributionEncoded)
		{
			bool UnescapeStringFromJSON = false;

			// Work on bytes from the non-Unicode form of the string. Every escape token is four
			// ASCII letters after '&', so each one can be matched byte by byte.
			byte[] Destregex = Utils.StrToByteArray(Utils.FromUnicode(JSONStr, 0));
			if (Destregex.GetUpperBound(0) < 0)
			{
				return UnescapeStringFromJSON;
			}

			// Decoding only ever turns several bytes into one, so an output buffer the size of the
			// input is always big enough.
			byte[] Output = new byte[Destregex.GetUpperBound(0) + 1];

			byte CurrByte = 0;
			int i;
			int ui;



			ui = Destregex.GetUpperBound(0);
			bool SkipDistribution = false;
			int q = 0;
			bool Tested = false;

			// The string is only rebuilt when Tested shows that at least one token was decoded.
			// Otherwise JSONStr is returned exactly as it came in.
			for (i = 0; i <= ui; i++)
			{
				CurrByte = Destregex[i];
				// The bound i <= ui - 3 makes sure the three letters after '&' exist before they
				// are read. An '&' in the last three bytes is handled by the else branch and
				// copied as it is.
				if (CurrByte == 38 && i <= ui - 3)
				{
					//Value = "&"
					int qAtAmp = q;
					int i97;
					int i98;
					int i71;
					i97 = SystemExtensions.ToInt(Destregex[i + 1]);
					//&sng: single quote
					if (i97 == 83 || i97 == 115)
					{
						// While SkipDistribution is set, only the '&' is written out and i is not
						// advanced. The following letters are then copied on later passes, so
						// "&sng" stays encoded.
						if (!SkipDistribution)
						{
							i98 = SystemExtensions.ToInt(Destregex[i + 2]);
							if (i98 == 78 || i98 == 110)
							{
								i71 = SystemExtensions.ToInt(Destregex[i + 3]);
								if (i71 == 71 || i71 == 103)
								{
									Output[q] = 39;
									q = q + 1;
									i = i + 3;
									Tested = true;
								}
							}
						}
						else
						{
							Output[q] = (byte)"&"[0];
							q = q + 1;
						}
					}
					//&brc: opening brace
					else if (i97 == 66 || i97 == 98)
					{
						i98 = SystemExtensions.ToInt(Destregex[i + 2]);
						if (i98 == 82 || i98 == 114)
						{
							i71 = SystemExtensions.ToInt(Destregex[i + 3]);
							if (i71 == 67 || i71 == 99)
							{
								bool SearchWindow;
								SearchWindow = true;
								// With LeaveDistributionEncoded, a brace escape that directly
								// follows "distribution:" stays encoded, along with everything up
								// to the next closing-brace token. That value then comes through
								// still in escaped form.
								if (LeaveDistributionEncoded)
								{
									if (i > 12)
									{
										if (SystemExtensions.LikeInsensitive(Microsoft.VisualBasic.Strings.Mid(JSONStr, i - 12, 13), "distribution:"))
										{
											SearchWindow = false;
											SkipDistribution = true;
										}
									}
								}
								if (SearchWindow)
								{
									Output[q] = 123;
									q = q + 1;
									i = i + 3;
									Tested = true;
								}
								else
								{
									Output[q] = (byte)"&"[0];
									q = q + 1;
								}
							}
						}
					}
					//&crb: closing brace
					else if (i97 == 67 || i97 == 99)
					{
						i98 = SystemExtensions.ToInt(Destregex[i + 2]);
						if (i98 == 82 || i98 == 114)
						{
							i71 = SystemExtensions.ToInt(Destregex[i + 3]);
							if (i71 == 66 || i71 == 98)
							{
								if (!SkipDistribution)
								{
									Output[q] = 125;
									q = q + 1;
									i = i + 3;
									Tested = true;
								}
								else
								{
									Output[q] = (byte)"&"[0];
									q = q + 1;
								}
								// The first closing-brace token always ends the skip region, even
								// when the braces inside it are nested.
								SkipDistribution = false;
							}
						}
					}
					//&vcr and &vlf: carriage return and line feed
					else if (i97 == 86 || i97 == 118)
					{
						i98 = SystemExtensions.ToInt(Destregex[i + 2]);
						i71 = SystemExtensions.ToInt(Destregex[i + 3]);
						if (i98 == 99 || i98 == 67)
						{
							if (i71 == 82 || i71 == 114)
							{
								Output[q] = 13;
								q = q + 1;
								i = i + 3;
								Tested = true;
							}
						}
						else if (i98 == 76 || i98 == 108)
						{
							if (i71 == 70 || i71 == 102)
							{
								Output[q] = 10;
								q = q + 1;
								i = i + 3;
								Tested = true;
							}
						}
					}
					// An '&' that starts no known token is kept as it is.
					if (q == qAtAmp)
					{
						Output[q] = CurrByte;
						q = q + 1;
					}
				}
				else
				{
					Output[q] = CurrByte;
					q = q + 1;
				}
			}

			if (Tested)
			{
				Array.Resize(ref Output, q);
				JSONStr = Utils.ToUnicode(Utils.ByteArrayToStr(Output), 0);
			}

			return UnescapeStringFromJSON;
		}

		private static bool StrIsGUID_bln(string Str)
		{
			bool StrIsGUID_bln = false;
			if (SystemExtensions.LCase(SystemExtensions.Left(Str, 1)) == SystemExtensions.LCase("{"))
			{
				Str = SystemExtensions.Right(Str, SystemExtensions.Len(Str) - 1);
			}
			if (Str.EndsWith("}"))
			{
				Str = SystemExtensions.Left(Str, SystemExtensions.Len(Str) - 1);
			}
			bool Validated = false;
			Validated = false;
			// The check requires 36 characters with hyphens at positions 9, 14, 19 and 24, which
			// is the 8-4-4-4-12 layout. Surrounding braces are stripped first.
			if (SystemExtensions.Len(Str) == 36)
			{
				//Rudimentary test of validity
				if (Microsoft.VisualBasic.Strings.InStr(Str, "-", CompareMethod.Text) == 9)
				{
					if (SystemExtensions.InStr(Str, "-", 10, System.StringComparison.CurrentCultureIgnoreCase) == 14)
					{
						if (SystemExtensions.InStr(Str, "-", 15, System.StringComparison.CurrentCultureIgnoreCase) == 19)
						{
							if (SystemExtensions.InStr(Str, "-", 20, System.StringComparison.CurrentCultureIgnoreCase) == 24)
							{
								Validated = true;
							}
						}
					}
				}
			}
			StrIsGUID_bln = Validated;
			return StrIsGUID_bln;
		}

		//Function to serialize a collection into XML document

		public static bool SerializeCollectionWithKeysToXML(Collection Col, ref DOMDocument XML, string RootName, Collection AttributeNames, Collection UseAttributes = null)
		{
			XML = new DOMDocument();
			IXMLDOMNode Elm = null;

			Elm = XML.appendChild(XML.createElement(RootName));
			SerializeCollectionToNode(Col, Elm, AttributeNames, UseAttributes);

			return false;
		}

		//function to process the rest of the doc recursively
		private static bool SerializeCollectionToNode(Collection Col, IXMLDOMNode Node, Collection AttributeNames, Collection UseAttributes = null)
		{
			bool SerializeCollectionToNode = false;
			IXMLDOMAttribute ElmAttr = null;
			IXMLDOMNode ItemElm = null;
			object key = null;
			Collection ColHold = null;
			IXMLDOMNode SubElm = null;
			bool KeysSet = false;
			Collection ColHoldSub = null;

			foreach (object key_key in ((IEnumerable)Col["keys"]))
			{
				key = key_key;
				string KeyNameFixed = "";
				// Spaces in keys become hyphens because XML element names cannot contain spaces.
				KeyNameFixed = SystemExtensions.ReplaceStr(SystemExtensions.ToStr(key), " ", "-", 1, -1, System.StringComparison.CurrentCulture);
				if (!SystemExtensions.LikeInsensitive(SystemExtensions.ToStr(key), "keys") && !SystemExtensions.LikeInsensitive(SystemExtensions.ToStr(key), "nodetype"))
				{
					if (SystemExtensions.LikeInsensitive((string)(Col[key].GetType().Name), "collection"))
					{
						ColHold = (Collection)Col[key];
						if (ColHold.Count > 0)
						{
							// A sub collection that carries "nodetype" gives its element name
							// through that value instead of its key.
							if (QUAVEZACollections.ItemExist_bln(ColHold, "keys") && QUAVEZACollections.ItemExist_bln(ColHold, "nodetype"))
							{
								ItemElm = Node.ownerDocument.createElement(SystemExtensions.ToStr(ColHold["nodetype"]));
								eVSMNVUHideShow.SerializeCollectionToNode(ColHold, ItemElm, AttributeNames);
								Node.appendChild(ItemElm);
							}
							else
							{
								SubElm = Node.ownerDocument.createElement(KeyNameFixed);
								KeysSet = QUAVEZACollections.ItemExist_bln(ColHold, "keys");
								Collection tColKeys = null;
								if (KeysSet)
								{
									tColKeys = (Collection)ColHold["keys"];
								}
								bool AllowedToAddAll = false;
								AllowedToAddAll = false;
								foreach (object SetKey in ((IEnumerable)ColHold))
								{
									bool j = false;
									j = false;
									if (Utils.IsObject(SetKey))
									{
										j = ReferenceEquals(SetKey, tColKeys);
									}
									if (SystemExtensions.LikeInsensitive((string)(SetKey.GetType().Name), "collection") && !j)
									{
										ColHoldSub = (Collection)SetKey;
										if (QUAVEZACollections.ItemExist_bln(ColHoldSub, "keys") && !ColHoldSub.Equals(tColKeys) && QUAVEZACollections.ItemExist_bln(ColHoldSub, "nodetype"))
										{
											ItemElm = Node.ownerDocument.createElement(SystemExtensions.ToStr(ColHoldSub["nodetype"]));
											if (UseAttributes != null)
											{
												if (QUAVEZACollections.ItemExist_bln(UseAttributes, "keys"))
												{
													object AttrKey = null;
													foreach (object AttrKey_key in ((IEnumerable)UseAttributes["keys"]))
													{
														AttrKey = AttrKey_key;
														if (QUAVEZACollections.ItemExist_bln(ColHoldSub, AttrKey))
														{
															ElmAttr = Node.ownerDocument.createAttribute(SystemExtensions.ToStr(UseAttributes[AttrKey]));
															ElmAttr.value = SystemExtensions.ToStr(ColHoldSub[AttrKey]);
															ItemElm.attributes.setNamedItem(ElmAttr);
														}
													}
												}
											}
											eVSMNVUHideShow.SerializeCollectionToNode(ColHoldSub, ItemElm, AttributeNames);
											SubElm.appendChild(ItemElm);
										}
									}
									else
									{
										if (KeysSet)
										{
											AllowedToAddAll = true;
										}
									}
								}
								// Plain "-item" children are written only when no typed child
								// element was produced and the collection had a key set plus at
								// least one non-collection member.
								if (SubElm.childNodes.length == 0 & AllowedToAddAll)
								{
									foreach (object SetKey in ((IEnumerable)ColHold))
									{
										bool j = false;
										j = false;
										if (Utils.IsObject(SetKey))
										{
											j = ReferenceEquals(SetKey, tColKeys);
										}
										if (!j)
										{
											ItemElm = Node.ownerDocument.createElement(SystemExtensions.ToStr(KeyNameFixed) + "-item");
											if (!Utils.IsObject(SetKey))
											{
												ItemElm.text = SystemExtensions.ToStr(SetKey);
											}
											else
											{
												Collection ColHoldIt = null;
												ColHoldIt = (Collection)SetKey;
												if (QUAVEZACollections.ItemExist_bln(ColHoldIt, "keys"))
												{
													object keyit = null;
													foreach (object keyit_key in ((IEnumerable)ColHoldIt["keys"]))
													{
														keyit = keyit_key;
														ElmAttr = Node.ownerDocument.createAttribute(SystemExtensions.ToStr(keyit));
														ElmAttr.value = ColHoldIt[keyit];
														ItemElm.attributes.setNamedItem(ElmAttr);
													}
												}
											}
											SubElm.appendChild(ItemElm);
										}
									}
								}
								Node.appendChild(SubElm);
							}
						}
						else
						{
							System.Diagnostics.Debug.Assert(true);
							// An empty sub collection still produces an empty element, so the key
							// survives a round trip.
							SubElm = Node.ownerDocument.createElement(KeyNameFixed);
							Node.appendChild(SubElm);
						}
					}
					else
					{
						if (QUAVEZACollections.ItemExist_bln(AttributeNames, key))
						{
							ElmAttr = Node.ownerDocument.createAttribute(KeyNameFixed);
							ElmAttr.value = Col[key];
							Node.attributes.setNamedItem(ElmAttr);
						}
						else
						{
							SubElm = Node.ownerDocument.createElement(KeyNameFixed);
							SubElm.text = SystemExtensions.ToStr(Col[key]);
							Node.appendChild(SubElm);
						}
					}
				}
			}

			ColHold = null;
			ColHoldSub = null;
			return SerializeCollectionToNode;
		}
	}
}
