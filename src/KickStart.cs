/*
 * Boots the application as a MonoBehaviour that persists across scenes. Start checks where the
 * build runs from and hands this component to FacadeManager, and StartTwo begins downloading the
 * content bundles listed in the configuration tree. A coroutine fetches one bundle at a time,
 * reads its metadata list, merges the listed XML into the facade data and stores the other assets
 * under prototype paths. PostInit moves to the next bundle or, after the last one, runs the final
 * set-up and dispatches the boot-complete event. Update and OnGUI stay idle until initialised is
 * set.
 */
using UnityEngine;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace TorroNor
{
	/// <summary>
	/// Kick start. This is the first file that gets loaded by the engine.
	/// its purpose is to load the application into memory
	/// </summary>
	public abstract class KickStart : MonoBehaviour
	{
		/// <summary>
		/// Set only at the very end of PostInit; it gates Update, OnGUI and any later PostInit
		/// calls.
		/// </summary>
		protected bool initialised = false;
		public bool IsInitialised
		{
			get{ return initialised; }
		}
		
		
		/// <summary>
		/// Load writes this field, and LoadFromURL, StoreAdditionalAsset and GetAdditionalAssetPath
		/// read it. Only one bundle load can therefore run at a time: a second Load before the
		/// first finishes would change the URL that all of them see.
		/// </summary>
		private string urlToLoad = "";
		
		//
		// progress
		//
		LinkedList<string> initBundleList;
		LinkedListNode<string> currentInitBundle;
		/// <summary>
		/// Number of bundles already finished; getProgress adds it to the current bundle's download
		/// and parse fractions.
		/// </summary>
		int currentBundleIndex = 0;
		
		float currentParseIndex = 0;
		float currentParseTotal = 1;	// must initialise as not zero
		
		/// <summary>
		/// Facade manager instance.
		/// </summary>
		protected FacadeManager facadeManager;
		
		//
		//	editor inspectable properties
		//
		public string initXMls = "config.initXMLs";
		/// <summary>
		/// Path in the facade tree whose children's string values are bundle URLs, loaded in child
		/// order.
		/// </summary>
		public string initBundles = "config.initBundles";
		public string assetRootPath = "prototypes.additionalAssets";
		
		public bool doAllowLocalExecution = false;
		/// <summary>
		/// When null or empty, any web domain passes the check as long as the scheme rule is met.
		/// </summary>
		public string[] trustedDomains;
		public string bootCompleteEvent = "Boot.bootComplete";
		
		public TextAsset[] xmls;			// initialisation xmls
		
		public AudioClip[] allAudio;		// this is referenced both by the unity components and the game atlas / localised atlas
		
		public UnityEngine.Object[] additionalAssetsToParse;
		
		WWW currentDownload;
		
		
		/// <summary>
		/// Applications the init.
		/// </summary>
		public abstract void applicationInit();
		
	
	
		/// <summary>
		/// Start this instance.
		/// </summary>
		void Start()		
		{
			checkTrustedDomains(Application.dataPath);	// e.g. on iphone data path is file:///var/mobile/Applications/81CA4A08-1247-43A5-992E-26F1962A9CC5/Test.app/Data
			// Kept across scene loads, so OnLevelWasLoaded and the per-frame forwarding keep
			// working after level changes.
			DontDestroyOnLoad(this);
			
			Debug.Log("KickStart: Initialising Facade Manager");				
			facadeManager = FacadeManager.Instance;
			// setup receives this component; bundle loading starts only when StartTwo is called.
			facadeManager.setup(this);
		}
		
		
		
		/// <summary>
		/// Checks the trusted domains.
		/// </summary>
		/// <param name='url'>
		/// URL.
		/// </param>
		public void checkTrustedDomains(string url)
		{
			// Editor and development builds skip every check, so these rules apply only to release
			// players.
			if(Debug.isDebugBuild || Application.isEditor)
			{
				return;
			}
			// In a release build, a path or URL that is neither http nor https is refused unless
			// doAllowLocalExecution is set.
			if( !doAllowLocalExecution && url.Substring(0, 7) != "http://" && url.Substring(0, 8) != "https://")	// release build, and is not at web url
			{
				Debug.LogError("Local testing is not permitted on release builds ["+url+"]. Shutting down...");
				DestroyImmediate(this.gameObject);					
			}
			if(trustedDomains == null || trustedDomains.Length == 0)
			{
				return;
			}
			
			foreach(string domain in trustedDomains)
			{
				if(isOnDomain(url, domain))
				{
					Debug.Log("Domain is valid ["+url+"].");
					return;
				}
			}
			
			Debug.LogError("Domain is not on valid domain list ["+url+"]. Shutting down...");
			DestroyImmediate(this.gameObject);
		}
		
		private static bool isOnDomain(string url, string domain)
		{
			if(domain == null || domain.Length == 0)
			{
				return false;
			}
			// For file URLs it is enough for the domain text to appear anywhere in the string.
			if(url.StartsWith("file://", System.StringComparison.OrdinalIgnoreCase))
			{
				return url.IndexOf(domain) != -1;
			}
			int domainSchemeEnd = domain.IndexOf("://");
			string expected = (domainSchemeEnd == -1 ? domain : domain.Substring(domainSchemeEnd + 3)).TrimStart('.');
			if(expected.Length == 0)
			{
				return false;
			}
			int schemeEnd = url.IndexOf("://");
			string location = schemeEnd == -1 ? url : url.Substring(schemeEnd + 3);
			int authorityEnd = location.IndexOfAny(new char[]{'/', '?', '#'});
			// Any user-info part before the last '@' of the authority is removed, so matching
			// starts at the host name.
			int userInfoEnd = (authorityEnd == -1 ? location : location.Substring(0, authorityEnd)).LastIndexOf('@');
			if(userInfoEnd != -1)
			{
				location = location.Substring(userInfoEnd + 1);
			}
			int hostEnd = location.IndexOfAny(new char[]{':', '/', '?', '#'});
			if(hostEnd == -1)
			{
				hostEnd = location.Length;
			}
			int start = 0;
			while(true)
			{
				if(location.Length - start >= expected.Length &&
					string.Compare(location, start, expected, 0, expected.Length, System.StringComparison.OrdinalIgnoreCase) == 0)
				{
					int next = start + expected.Length;
					// An allowed domain that ends in '/' accepts whatever follows it, so it can
					// include a path prefix.
					if(next == location.Length || expected[expected.Length - 1] == '/' || ":/?#".IndexOf(location[next]) != -1)
					{
						return true;
					}
				}
				int dot = location.IndexOf('.', start, hostEnd - start);
				if(dot == -1)
				{
					return false;
				}
				start = dot + 1;
			}
		}
		
	
		/// <summary>
		/// Starts the two.
		/// </summary>
		public void StartTwo()
		{
			Debug.Log ("KickStart: Loading Prerequisites");
			LoadPrequisites();
		}

		public void PostInit()
		{
			if(initialised)
			{
				return;	
			}
			
			// A non-null current bundle means a bundle has just finished. The call moves to the
			// next one and resets the per-bundle parse counters; the total goes back to 1 so
			// getProgress never divides by zero.
			if(currentInitBundle != null)	//	move to next initBundle
			{
				currentInitBundle = currentInitBundle.Next;
				currentBundleIndex++;
				currentParseIndex = 0;
				currentParseTotal = 1;
			}
			
			// The order matters here. Additional assets are stored before applicationInit, the
			// facades are initialised before audio and localisation use them, and initialised is
			// set only after the boot event, so Update and OnGUI start only once boot has been
			// announced.
			if( currentInitBundle == null )	//	all init bundles have been loaded, or none were specified
			{
				ParseAdditionalAssets();
				
				Debug.Log("KickStart: Application Init");
				applicationInit();
				
				facadeManager.init();
				
				ParseAudioAssets();
					
				
				//
				//	initialise localisation
				//
				if( Facades<ScreenFacade>.Instance != null)
				{									
					Facades<ScreenFacade>.Instance.initLocalisation();
				}
				
				Debug.Log("KickStart: Boot Complete");
				facadeManager.dispatchEvent( bootCompleteEvent );
				
				Debug.Log("KickStart: Done");
				initialised = true;
			}
			else
			{
				Load ( currentInitBundle.Value );
			}			
		}
		
		
		//
		//	load the config, sets and prototypes files
		//
		private void LoadPrequisites()
		{
			if(initBundles == null || initBundles == "")
			{
				Debug.Log ("Load Prequisites: no init bundle specified");
				PostInit();
				return;
			}
						
			// When the list is missing or empty, PostInit goes straight to the final steps because
			// currentInitBundle is still null.
			TreeItem initBundlesTreeItem = facadeManager.getItem( initBundles );
			if(initBundlesTreeItem == null || initBundlesTreeItem.numItems == 0)
			{
				Debug.LogWarning ("Initialisation bundles were specified '"+initBundles+"' but do not exist, booting anyway");
				PostInit();
				return;
			}
			
			Debug.Log ("Load Prequisites: Loading Bundles");
			
			//
			//	Used to load an asset, while maintaining its given type.
			//	URL string can be an absoulte path as in "file:///C:/Documents and Settings/My Documents/MyTestFile.png" for Windows, "file:///Network/MyDocuments/MyDocumentTwo/MyTestFileTwo.png" for Mac
			//	URL's should already be URL encoded when passed in as strings. Use WWW.EscapeURL to escape a string
			//	URL's should point toa *resource*, not a directory, on a web server. If the resource does not exist, the WWW resource will return a 404 error, and the error variable will be set.
			//
			
			TreeItem additionalAssets = facadeManager.getItem( assetRootPath, TreeItem.CreationMode.CreateIfNotExist );
			additionalAssets.saveRule = 'H';
			
			
			initBundleList = new LinkedList<string>();
			// A LinkedList keeps the bundles in child order, and PostInit walks it through
			// currentInitBundle.Next.
			foreach(TreeItem customBundle in initBundlesTreeItem.items)	//get a list of all the bundles to load
			{				
				initBundleList.AddLast( customBundle.Value.String );
			}
			
			currentInitBundle = initBundleList.First;
			Load( currentInitBundle.Value );
		}
		
		void ParseAdditionalAssets()
		{
			Debug.Log ("Parsing Additional Assets");
			// Inspector-assigned objects are stored under their own names with no metadata entry,
			// so they are never treated as animation.
			foreach(UnityEngine.Object obj in additionalAssetsToParse)
			{
				StoreAdditionalAsset(obj, obj.name, null);
			}
		}
		
		protected void ParseAudioAssets()
		{
			// Skipped when no AudioFacade exists; otherwise the whole allAudio array is handed
			// over in one call.
			if(Facades<AudioFacade>.Instance == null)
			{
				return;	
			}
			Debug.Log ("Parsing Audio Assets");
			Facades<AudioFacade>.Instance.addAudio(allAudio);
		}
		
		
		
		public void Load( string url )
		{
			// Each bundle URL goes through the same domain check as the start-up data path.
			FacadeManager.kickStart.checkTrustedDomains(url);
			
			urlToLoad = url;
			
			Debug.Log("Loading Bundles From "+url);
			// The coroutine is started by name and reads urlToLoad rather than taking a parameter,
			// which is why the field is set first.
			StartCoroutine("LoadFromURL");
		}
		
		
		
		
		
		
		
		IEnumerator LoadFromURL()
		{
			currentDownload = new WWW(urlToLoad);
			currentDownload.threadPriority = ThreadPriority.Low;
			yield return currentDownload;
			
			// error stays null on success; onBundleWasLoaded receives the URL together with null
			// or the failure message.
			if(currentDownload.isDone)
			{
				string error = null;
				
				AssetBundle assetBundle = currentDownload.assetBundle;		
				if(assetBundle == null)
				{
					error = "Could not download assetbundle";
					Debug.LogWarning(error);
				}
				else
				{
				
					//	first extract the XMLs. they are dependent on prefabs
					AssetBundleRequest assetBundleRequest = assetBundle.LoadAsync("metadata", typeof(TextAsset) );
					yield return assetBundleRequest;
					
					if(assetBundleRequest.asset == null)
					{
						error = "Could not find metadata.xml";
						Debug.LogWarning(error);
					}
					else	//	load additional files
					{
						TextAsset metadataXML = (TextAsset)assetBundleRequest.asset;
					 	TreeItem metadata = facadeManager.XMLData.getItemFromXML( metadataXML.text );
						
						// Each metadata child names one asset: its id is the type ("xml" or
						// anything else) and its value is the asset's name in the bundle. The
						// total is set before the loop so getProgress can report the fraction
						// parsed.
						currentParseTotal = metadata.numItems;
						
						//
						//	then extract all assets listed in the metadata
						//
						foreach(TreeItem asset in metadata.items)
						{
							string assetName = asset.Value.String;
							string assetType = asset.getId();
						
							assetBundleRequest = assetBundle.LoadAsync(assetName, typeof(UnityEngine.Object) );
							yield return assetBundleRequest;
							// Counted even when the asset is missing, so progress still moves
							// forward before the loop stops.
							currentParseIndex++;
							
							if(assetBundleRequest.asset == null)
							{
								error = "Aborted bundle load due to missing asset: "+assetName;
								Debug.LogWarning(error);
								// The remaining assets are skipped, while those already stored
								// stay registered.
								break;
							}
							
							if(assetType == "xml")
							{
								TextAsset xmlTextAsset = (TextAsset)assetBundleRequest.asset;
								// XML assets are merged into the facade data. Other assets go to
								// StoreAdditionalAsset together with their metadata entry, whose
								// id decides whether they are treated as animation.
								facadeManager.XMLData.addXMLFromString( xmlTextAsset.text );								
							}
							else
							{							
								StoreAdditionalAsset(assetBundleRequest.asset, assetName, asset);
							}
						}
					}
				}
				facadeManager.onBundleWasLoaded(urlToLoad, error);
			}
			
			yield return null;
		}
		
		/// <summary>
		/// Gets the progress. Usable during init, or for loading new bundles
		/// </summary>
		/// <returns>
		/// The progress.
		/// </returns>
		public float getProgress()
		{	//	currentParseTotal is initialised to 1 in case of empty parsing operation- prevents discovered "error" in loading
			// Returns 0 before any download has started or when no bundle list exists.
			if(currentDownload == null || initBundleList == null || initBundleList.Count == 0)
			{
				return 0;
			}
			if(!initialised)
			{
				// Within each bundle's share, the download counts for 70% and parsing for 30%.
				// With 3 bundles, on the second (index 1), with the download complete and 5 of 10
				// assets parsed: (1 + 0.7 + 0.15) / 3 ≈ 0.62.
				return ( currentBundleIndex + currentDownload.progress*0.7f + currentParseIndex/currentParseTotal*0.3f ) / initBundleList.Count;
			}
			// After boot, only the latest download's own progress is reported, for bundles loaded
			// later through Load.
			return currentDownload.progress;
		}
		
		
		
		public void StoreAdditionalAsset(UnityEngine.Object assetObject, string assetName, TreeItem asset)	//	need this to store into a single fixed file path
		{	
			// Removing the suffixes gives "Tree_PREFAB" and "Tree_DYNAMIC" the same name "Tree",
			// so they share one lookUp entry and one storage path.
			assetName = assetName.Replace("_DYNAMIC", "");	// hack!!! dynamic textures come out as the same names as the prefabs...
			assetName = assetName.Replace("_PREFAB", "");
			
			System.Type objType = assetObject.GetType();
			// save lookup vals
			string lookUpPath = "lookUp."+assetName;
			// The lookUp entry records where an asset name was first stored; later assets with the
			// same name reuse that path instead of building a new one.
			TreeItem lookUpTI = facadeManager.getItem( lookUpPath );
			TreeItem assetRoot = null;
			
			if(lookUpTI == null)
			{
				string additionalAssetPath = GetAdditionalAssetPath(asset != null && asset.IdEquals("animation"), urlToLoad, assetName);
				
				lookUpTI = facadeManager.getItem( lookUpPath, TreeItem.CreationMode.Create);
				lookUpTI.Value.String = additionalAssetPath;
				// The new lookUp value is marked as not dirty right after it is written.
				lookUpTI.Value.isDirty = false;
				
				assetRoot = facadeManager.getItem( additionalAssetPath, TreeItem.CreationMode.CreateIfNotExist);
			}
			else
			{
				assetRoot = facadeManager.getItem( lookUpTI.Value.String );
			}
			
			
			if(assetRoot == null)
			{
				Debug.LogWarning("Asset '"+assetName+"': unable to save to prototypes");
				return;
			}
			
			// Value.SetValue is generic, so reflection closes it over the asset's runtime type; a
			// Texture2D is stored through SetValue<Texture2D> rather than as a plain Object.
			MethodInfo baseMethod = typeof(Value).GetMethod("SetValue");
			MethodInfo newMethod = baseMethod.MakeGenericMethod(new System.Type[] {objType});
			newMethod.Invoke( assetRoot.Value, new object[]{assetObject} );
		}

		/// <summary>
		/// Gets the additional asset path.
		/// </summary>
		/// <returns>
		/// The additional asset path.
		/// </returns>
		/// <param name='isAnimation'>
		/// Is animation.
		/// </param>
		/// <param name='url'>
		/// URL.
		/// </param>
		/// <param name='assetName'>
		/// Asset name.
		/// </param>
		private string GetAdditionalAssetPath(bool isAnimation, string url, string assetName)
		{
			StringBuilder assetPathStringBuilder = new StringBuilder();
			assetPathStringBuilder.Append( assetRootPath );
			assetPathStringBuilder.Append (".");
			if(isAnimation)	// this is a workaround so that animation data doesn't get parsed into expected prototype. scene-specific, as each scene has only one animation type, and it isn't an additional prototype
			{						
				string animationPathPrefix = "animation";
				// The scene name comes from urlToLoad: for ".../bundles/forest.unity3d", cutting
				// from the last '.' and then up to the last '/' leaves "forest". An animation
				// "Walk" under the default root then lands at
				// "prototypes.additionalAssets.animation.forest.Walk", while a non-animation asset
				// goes to "prototypes.additionalAssets.Walk".
				string animationScene = urlToLoad.Remove(urlToLoad.LastIndexOf('.'));
				animationScene = animationScene.Remove(0, animationScene.LastIndexOf('/')+1);
	
				assetPathStringBuilder.Append( animationPathPrefix );
				assetPathStringBuilder.Append (".");
				assetPathStringBuilder.Append( animationScene );
				assetPathStringBuilder.Append (".");
			}
			assetPathStringBuilder.Append( assetName );
			
			return assetPathStringBuilder.ToString();
		}
		
		protected void traceSaveXMLFromPath(string path)
		{
			TreeItem itemToSave = facadeManager.getItem( path );
			// Logs the subtree at path as XML, or the whole facade tree when the path is not
			// found.
			XmlDocument theXML = itemToSave == null ? facadeManager.createSaveXML("Save") : itemToSave.createSaveXML("Save");

				
			StringWriter stringWriter = new StringWriter();
			
			
			XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
			theXML.WriteTo(xmlTextWriter);
										
			Debug.Log("Trace: "+stringWriter.ToString());
		}
		
		void OnLevelWasLoaded(int level)
		{
			if( Facades<GameSceneFacade>.Instance != null )
			{
				Debug.Log ("KICKSTART: OnLevelWasLoaded called. Level load progress ["+Facades<GameSceneFacade>.Instance.LevelLoadProgress+"], isDone? ["+Facades<GameSceneFacade>.Instance.LevelLoadOperationIsDone+"]");
			}
			// Level loads that GameSceneFacade reports as under half complete are ignored; when
			// there is no GameSceneFacade, every load is passed on.
			if( Facades<GameSceneFacade>.Instance != null && Facades<GameSceneFacade>.Instance.LevelLoadProgress < 0.5f)
			{
				return;
			}
						
			Debug.Log("KICKSTART: New scene loaded ["+ Application.loadedLevelName +"]");
			FacadeManager.Instance.onLevelWasLoaded(level);
		}
		
		public UnityEngine.Object createObject( UnityEngine.Object obj )
		{
			// Lets code that is not a MonoBehaviour call Instantiate through this component.
			return Instantiate( obj );
		}
				
		public virtual void OnApplicationQuit()
		{
			FacadeManager.Instance.quit();
		}
		
		protected virtual void Update()
		{
			if(!initialised)
			{
				return;
			}	
			
			// update framerate for programs
			facadeManager.Update();
			// Each frame the facades are updated before the input controls.
			Controls.Instance.update();
		}
		
		protected virtual void OnGUI()
		{
			if(!initialised)
			{
				return;
			}	
			// otherwise dispatch GUI messages
			facadeManager.OnGUI();
			
		}	
	}
}
