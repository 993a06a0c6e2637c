/*
 * Builds one shared configuration tree from XML through a chain of asynchronous steps. init reads
 * web-player boot parameters for an external config, and init2 adds the bundled text assets and
 * can fetch a localisation file. init3 queues further listed files, which loadNextInitXML fetches
 * one at a time, and init4 then hands over to the next setup step. Every download goes through
 * loadXML, which keeps one callback and one request in instance fields, so loads must run one
 * after another. Parsed XML becomes a TreeItem hierarchy, and an overlay child can override, add
 * to or merge into another branch.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

namespace TorroNor
{
	public class XMLData
	{
		/// <summary>
		/// Key under which save data is stored in PlayerPrefs, also passed to createSaveXML as the
		/// document name.
		/// </summary>
		private static string PLAYER_PREFS_XML_ID = "saveData";
		
		// allow us to deal with local and web crossdomain accessing (also for building installer version for publish)
		static string PREPEND_FILE_PATH = Application.isEditor ? "file:///" : "";
		/// <summary>
		/// Substituted for [ROOTPATH]; in the editor it carries the file URL prefix so it can be
		/// used as a WWW address.
		/// </summary>
		private static string FULL_DATA_PATH = PREPEND_FILE_PATH + Application.dataPath;
		/// <summary>
		/// Unprefixed data path, substituted for [APPPATH].
		/// </summary>
		private static string APP_DATA_PATH = Application.dataPath;
	
		// xml defined locations
		public const string PLAYER_PREFS = "PLAYER_PREFS";
		/// <summary>
		/// Reserved xmlName values for saveTreeItemAsXML; any other name is matched against the
		/// bundled text asset names.
		/// </summary>
		public const string API = "API";
	
		// vars used while loading multiple xml
		XMLReturnFunction onXMLComplete;
		/// <summary>
		/// The callback, request and coroutine are overwritten by each loadXML call, which is why
		/// each next load starts only from the previous load's callback.
		/// </summary>
		Coroutine xmlLoader;
		public WWW xmlwww;
		/// <summary>
		/// Set once boot parameters supply a config, so init2 skips the bundled asset named
		/// "config" in the web player.
		/// </summary>
		bool hasUsedExternalConfig;
		/// <summary>
		/// Remaining URLs from the init list, consumed from the front.
		/// </summary>
		List<string> initXMLs;
		
		public XMLData () {
			// do nothing - the XMLData class holds all our constants
		}
		
		/// <summary>
		/// Outside the web player it goes straight to init2. Otherwise it splits the player's
		/// source URL on '?' and '&amp;'. With "?config=&lt;cfg&gt;...&lt;/cfg&gt;" the XML is
		/// added inline before init2, while with "?config=data/cfg.xml" the file is downloaded and
		/// XMLLoadComplete continues to init2.
		/// </summary>
		public void init() {
			if(!Application.isWebPlayer) { //note the !
				init2();
				return;
			}
			if(Debug.isDebugBuild)
				Debug.Log("Boot params: "+Application.srcValue);
			string[] pair = Application.srcValue.Split('?');
			if(pair.Length <= 1) {
				init2();
				return;
			}
			string[] opts = pair[1].Split('&');// get the pairs
			string[] kv;//for the key_value pair
			foreach (string s in opts) {//iterate thru pairs
				kv = s.Split(new char[] {'='}, 2);// key before the first '=', the rest is the value
				switch(kv[0]) {//switch on the key
				case "config":
					//we use this flag to ensure the internal config isn't used
					hasUsedExternalConfig = true;
					// A value starting with '<' is taken as the XML itself rather than as a path.
					if(kv[1][0] == '<') {//if the first character is <, its embed XML
						addXMLFromString(kv[1]);//add it
						init2();//move on
					}
					else {//its probably a file, so load it
						loadXML(kv[1], XMLLoadComplete);
					}
					break;
				}
			}
			// A query without a config pair boots from the bundled assets alone.
			if(!hasUsedExternalConfig)
				init2();
		}
		
		/// <summary>
		/// Adds each non-null bundled asset in array order. The localisation path is looked up only
		/// afterwards, so it may come from those assets. If that path exists, init3 runs from
		/// XMLLoadComplete_Loc; otherwise init3 is called directly.
		/// </summary>
		public void init2() {
			// init user xmls
			TextAsset[] xmls = FacadeManager.kickStart.xmls;
			foreach(TextAsset xml in xmls) {
				if(xml == null)
					continue;
				if(hasUsedExternalConfig && Application.isWebPlayer && xml.name == "config")
					continue;
				if(Debug.isDebugBuild)
					Debug.Log("Loading: "+xml.name);
				addXMLFromString(xml.text);
			}
			TreeItem item = FacadeManager.Instance.getItem("config.fileLocation.localisation");
			if(item != null)
				loadXML( item.Value.String, XMLLoadComplete_Loc );
			else
				init3();
		}
		
		
		// ***********************	
		// GENERAL XML LOADER CODE
		// ***********************	
		public void loadXML(string xmlurl, XMLReturnFunction onXMLComplete){
			//checkTrustedDomains...
			FacadeManager.kickStart.checkTrustedDomains(xmlurl);
			// XMLWaitForLoad reads these fields, so a second call before completion replaces the
			// pending callback and request.
			this.onXMLComplete = onXMLComplete;
			xmlwww = new WWW (xmlurl);
			xmlLoader = FacadeManager.kickStart.StartCoroutine(XMLWaitForLoad());
		}
	
		/// <summary>
		/// Waits until the request finishes, whether it succeeded or failed, then hands it to the
		/// stored callback. The handlers add nothing when the text is empty.
		/// </summary>
		public IEnumerator XMLWaitForLoad () {
			yield return  xmlwww ;
			FacadeManager.kickStart.StopCoroutine(xmlLoader.ToString());
			this.onXMLComplete(this.xmlwww);
		}
	
		/// <summary>
		/// Completes the external config download and continues to init2 even when nothing was
		/// received.
		/// </summary>
		public void XMLLoadComplete(WWW wwwObject) {
			string text = wwwObject.text;
			if(Debug.isDebugBuild)
				Debug.Log("WWW.text = "+text);
			if (!string.IsNullOrEmpty(text))
				addXMLFromString(text);
			init2();
		}
		
		/// <summary>
		/// Same as XMLLoadComplete, but for the localisation file, and it continues to init3.
		/// </summary>
		public void XMLLoadComplete_Loc(WWW wwwObject) {
			string text = wwwObject.text;
			if(Debug.isDebugBuild)
				Debug.Log("Localisation WWW.text = "+text);
			if (!string.IsNullOrEmpty(text))
				addXMLFromString(text);
			init3();
		}
		
		/// <summary>
		/// The tree path of the list comes from kickStart.initXMls, and each child's value is a
		/// URL. A missing or empty list skips straight to init4.
		/// </summary>
		private void init3() {
			// init user xmls
			TreeItem loadList = FacadeManager.Instance.getItem(FacadeManager.kickStart.initXMls);
			if (loadList == null || loadList.numItems == 0) {
				init4();
				return;
			}
			initXMLs = new List<string>();
			foreach (TreeItem item in loadList.items)
				initXMLs.Add(item.Value.String);
			loadNextInitXML();
		}

		
		/// <summary>
		/// Each file is added before the next one is requested, so files enter the tree in list
		/// order.
		/// </summary>
		private void initXMLLoadComplete(WWW wwwObject) {
			string text = wwwObject.text;
			if(Debug.isDebugBuild)
				Debug.Log("WWW.text = "+text);
			if (!string.IsNullOrEmpty(text))
				addXMLFromString(text);
			loadNextInitXML();
		}
		
		/// <summary>
		/// Takes the head of the queue; once the queue is empty the chain ends at init4.
		/// </summary>
		private void loadNextInitXML() {
			if (initXMLs == null || initXMLs.Count == 0) {
				init4();
				return;
			}
			string currentLoad = initXMLs[0];
			initXMLs.RemoveAt(0);
			loadXML(currentLoad, initXMLLoadComplete);
		}

		
		private void init4() {
			FacadeManager.Instance.setupTwo();
		}
		
		/// <summary>
		/// Parses the string from an in-memory UTF-8 copy. A null XmlResolver stops the reader from
		/// fetching external resources referenced by the document.
		/// </summary>
		public TreeItem getItemFromXML (string xmlString) {
			UTF8Encoding encoding = new UTF8Encoding();
			byte[] byteArray = encoding.GetBytes(xmlString);
			MemoryStream stream = new MemoryStream(byteArray);
			XmlTextReader xmlReader = new XmlTextReader(stream);
			xmlReader.XmlResolver = null;
	
			return getXMLStreamAsTreeItem (xmlReader);
		}
		
		/// <summary>
		/// The overlay child is found before the document is added. overlayTreeItem then applies
		/// the overlay's siblings, meaning the other children of this parsed root.
		/// </summary>
		public void addXMLFromString(string xmlString) {
			TreeItem item = getItemFromXML (xmlString);
	
			TreeItem overlay = item.getItem ("overlay");
			
			//make sure we add this xml to our tree before we manipulate it
			FacadeManager.Instance.addItem(item, true);
			
			if (overlay != null) {
				overlayTreeItem (overlay);
			}
		}
		
		/// <summary>
		/// For PLAYER_PREFS, the data is serialised into one PlayerPrefs string. For any other
		/// name, xmlName must equal a bundled asset name, and the document is written to the path
		/// held at config.fileLocation.&lt;xmlName&gt;. For example, "config" is saved to the value
		/// of config.fileLocation.config.
		/// </summary>
		public void saveTreeItemAsXML(TreeItem item, XmlOverlayType type, string xmlName, string overlayPath) {
			if (item == null || string.IsNullOrEmpty(xmlName)) {
				Debug.LogError ("Incorrect parameter(s) passed to 'saveTreeItemAsXML'");
				return;
			}
			
			XmlDocument doc;
			switch (xmlName) {
			case API:
				break;
			case PLAYER_PREFS:
				// only save data
				doc = item.createSaveXML (PLAYER_PREFS_XML_ID);
				PlayerPrefs.SetString (PLAYER_PREFS_XML_ID, stringFromXML (doc));
				break;
			default:
				//default for config.xml etc....
				bool hasBeenSaved = false;
				TextAsset[] xmls = FacadeManager.kickStart.xmls;
				foreach(TextAsset xml in xmls) {
					if (xmlName == xml.name) {
						Debug.Log ("Saving " + xmlName);
						string path = FacadeManager.Instance.getItem ("config.fileLocation." + xmlName).Value.String;
						doc = item.createSaveXML (xmlName);
						Debug.Log (doc.OuterXml);
						doc.Save (path);
						hasBeenSaved = true;
						break;
					}
				}
				if (!hasBeenSaved) {
					Debug.LogWarning ("Xml '" + xmlName + "' not found in Kickstart xmls, so not written TreeItem '" + item.getId () + "'");
				}
				break;
			}
		}
		
		/// <summary>
		/// Writes the whole document through an XmlTextWriter into memory and returns the text
		/// without indentation.
		/// </summary>
		public static string stringFromXML (XmlDocument xmlDoc) {
			StringWriter sw = new StringWriter ();
			XmlTextWriter xw = new XmlTextWriter (sw);
			xmlDoc.WriteTo (xw);
			return sw.ToString();
		}
	
		/// <summary>
		/// overlayType and path are read from the overlay's attribute children, and an empty path
		/// targets the tree root itself. For example, &lt;root&gt;&lt;overlay overlayType="merge"
		/// path="config"/&gt;&lt;audio/&gt;&lt;/root&gt; merges audio into config: override calls
		/// overlayItem, add calls addItem(false) and merge calls addItem(true). Any other type
		/// changes nothing.
		/// </summary>
		public void overlayTreeItem (TreeItem overlay) {
			string overlayType = overlay.getItem("overlayType").Value.String;
			string path = overlay.getItem("path").Value.String;
			TreeItem source = path.Length == 0 ? FacadeManager.Instance : FacadeManager.Instance.getItem(path);
			
			if(source == null){
				Debug.LogError("Cannot find source path for overlay '"+path+"'");
				return;
			}
			
			TreeItem overlayParent = overlay.parent;
		
			if (overlayType == "override") {
				//override basically over-writes each item from the overrider to all matching across sources
				foreach (TreeItem item in overlayParent.items) {
					if(!item.IdEquals("overlay")) {
						source.overlayItem(item);
						Debug.Log ("Item ["+item.getId()+"] was used as override on ["+source.getId()+"]");
					}
				}
			}
			else if (overlayType == "add") {
				//add basically adds everything, including duplicates, to the source at the top level
				foreach (TreeItem item in overlayParent.items) {
					if(!item.IdEquals("overlay")) {
						source.addItem(item, false);
					}
				}
			}
			else if (overlayType == "merge") {
				//merge basically adds everything, but replaces duplicates, to the source at the top level
				foreach (TreeItem item in overlayParent.items) {
					if(!item.IdEquals("overlay")) {
						source.addItem(item, true);
					}
				}
			}
		}
		
		public TreeItem getDataFromXMLAsTreeItem (string xmlPath) {
			Debug.Log ("XML Loading: [" + xmlPath + "]");
			// A null or empty path yields an item named "blank" without reading anything.
			if (xmlPath == null || xmlPath.Length == 0)
				return TreeItem.createTreeItem("blank");
			using (XmlTextReader xmlReader  = new XmlTextReader (xmlPath))
				return getXMLStreamAsTreeItem (xmlReader);
		}
	
		/// <summary>
		/// Streams elements into a tree: the first element becomes the root, and each later element
		/// becomes a child of the item that is current when it is read. Text content is ignored, so
		/// data travels only in attributes. The method returns null when the input holds no
		/// element. Placeholders resolve against the shared tree as it stands before this document
		/// is added to it.
		/// </summary>
		public TreeItem getXMLStreamAsTreeItem (XmlTextReader reader) {
			if (reader == null)
				return TreeItem.createTreeItem("blank");
			TreeItem newItem = null;
			bool isEmptyNode = false;
			TreeItem currentItem = null;
			TreeItem previousItem = null;
			while (reader.Read()) {
				
				switch (reader.NodeType) {
					
				case System.Xml.XmlNodeType.Element:
					previousItem = currentItem;
					
					// create tree
					if (newItem == null) {
						newItem = TreeItem.createTreeItem(reader.Name);
						currentItem = newItem;
					} else {
						currentItem = previousItem.getItem (reader.Name, TreeItem.CreationMode.Create, false);
					}
	
					// Read before MoveToNextAttribute moves the reader onto attributes, where it
					// no longer reports the element's state.
					isEmptyNode = !reader.IsStartElement() || reader.IsEmptyElement;
	
					while (reader.MoveToNextAttribute()) {
						// get our item type
						switch (reader.Name) {
							case "value":
								// Marked not dirty because the value comes from the file rather
								// than a later change.
								currentItem.Value.String = replaceSpecialCharachtersInString(reader.Value);
								currentItem.Value.isDirty = false;
								break;
							case "isResource":
								currentItem.Value.isResource = bool.Parse (reader.Value);
							break;
							case "type":
							// The item was first created with the default type. It is removed and
							// recreated under the same id with the named type, carrying over
							// saveRule, doBubbleSort and the value fields read so far.
							TreeItem tempItem = currentItem;
							// remove before adding new
							previousItem.removeItem(tempItem);
							currentItem = previousItem.getItem (tempItem.getId(), TreeItem.CreationMode.Create, false, reader.Value);
							currentItem.saveRule = tempItem.saveRule;
							currentItem.doBubbleSort = tempItem.doBubbleSort;
							currentItem.Value.copyFieldsFrom(tempItem.Value);							
								break;
							case "update":
								currentItem.updateMethodName = reader.Value;
								break;
							case "save":
								// Only the first character of the attribute is kept.
								currentItem.saveRule = reader.Value[0];
								break;
						case "doBubbleSort":
							currentItem.doBubbleSort = bool.Parse(reader.Value);
								break;
							default:
								// everything else is an attribute
								TreeItem att = currentItem.getItem(reader.Name, TreeItem.CreationMode.Create, false);
								att.isAttribute = true;
								att.Value.String = replaceSpecialCharachtersInString(reader.Value);
								att.Value.isDirty = false;
								break;
						}
					}
	
					// A self-closing element gets no EndElement, so the cursor steps back to the
					// parent here.
					if (isEmptyNode) {
						currentItem = currentItem.parent;
						previousItem = (currentItem == null) ? null : currentItem.parent;
					}
	
					break;
					
				case System.Xml.XmlNodeType.EndElement:
					// Closing an element returns to its parent; previousItem is then that parent's
					// parent.
					currentItem = currentItem.parent;
					previousItem = (currentItem == null) ? null : currentItem.parent;
					break;
					
				case System.Xml.XmlNodeType.Attribute:
					break;
					
				case System.Xml.XmlNodeType.Text:
					break;
				}
			}
			return newItem;
		}
		
		/// <summary>
		/// Replaces each [...] token from left to right. [ROOTPATH] becomes FULL_DATA_PATH with
		/// "%20" turned into spaces, and [APPPATH] becomes the data path. Any other token is looked
		/// up as a tree path: "[config.lang]/text.xml" becomes "en/text.xml" when config.lang holds
		/// "en". Unknown tokens are logged and left in place.
		/// </summary>
		private string replaceSpecialCharachtersInString(string baseString) {
			// ignord pure data for speed purposes
			if (baseString.IndexOf ('[') == -1)
				return baseString;
		
			int fromIndex = -1;
			int toIndex = -1;
		
			do {
				fromIndex = baseString.IndexOf ('[', fromIndex + 1);
				toIndex = baseString.IndexOf (']', fromIndex);
				
				string substring = baseString.Substring (fromIndex, toIndex - fromIndex + 1);
				switch (substring) {
				case "[ROOTPATH]":
					baseString = baseString.Replace (substring, FULL_DATA_PATH. Replace ("%20", " "));
					continue;
				case "[APPPATH]":
					baseString = baseString.Replace (substring, APP_DATA_PATH);
					continue;
				default:
					string replacetext = substring.Substring (1, substring.Length - 2);
					TreeItem item = FacadeManager.Instance.getItem (replacetext);
					
					if (item != null) {
						string replacement = item.Value.String;
						// Replace rewrites every occurrence of the token at once.
						baseString = baseString.Replace (substring, replacement);
						if (replacement.Length == 0)
							fromIndex--; // the next token now starts where this one did
					} else {
						Debug.Log ("NOT FOUND: " + replacetext);
					}
					break;
				}
			} while(baseString.IndexOf ('[', fromIndex + 1) != -1);
			
		
			return baseString;
		}
		
		// get item if it exists, otherwise create it
		private TreeItem setTreeItemOnlyIfItDoesntAlreadyExist (TreeItem tree, string path) {
			TreeItem item = tree.getItem(path);
			if (item == null) {
				return tree.getItem(path, TreeItem.CreationMode.Create, false);
			}
			return item;
		}
		
		//XML function loader
		public delegate void XMLReturnFunction(WWW wwwObject);
	}
}
