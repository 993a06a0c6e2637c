/*
 * Loads scenes and keeps a registry of the loaded scene's objects under an "objects" child tree
 * item. A scene change starts in loadSceneA, which stores the target and locks out further
 * changes. It then either dispatches a transition event and waits for "sceneTransitionMidway" to
 * call loadSceneB, or calls loadSceneB at once. loadSceneB drops the old registry and loads the
 * level synchronously or through a coroutine. When "onLevelWasLoaded" arrives, sceneLoaded
 * rebuilds the registry from every object tagged "Parsable", dispatches the scene-loaded events
 * and finds the main camera; events naming a "gameItem" are forwarded to that object instead.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

using TorroNor;

namespace TorroNor{
public class GameSceneFacade : TreeItem 
{
	/// <summary>
	/// True whenever no asynchronous load is in flight, which includes synchronous loads that
	/// finish inside LoadLevel; otherwise it mirrors the running AsyncOperation.
	/// </summary>
	public bool LevelLoadOperationIsDone{
		get{
			if (!isloadingLevel)
				return true;
			return levelBeingLoaded.isDone;
		}
	}
	
	/// <summary>
	/// Reports 1 while idle so callers polling progress see a finished value; during an
	/// asynchronous load it passes through the AsyncOperation's progress.
	/// </summary>
	public float LevelLoadProgress{
		get{
			if (!isloadingLevel)
				return 1;
			return levelBeingLoaded.progress;
		}
	}
	
	/// <summary>
	/// Created on first access, so callers get a registry even before any scene was parsed.
	/// </summary>
	public TreeItem gameItems{
		get{ return getItem("objects", CreationMode.CreateIfNotExist); }
	}

	protected bool currentSceneIsGame = false;
	
	public string currentSceneId{
		get { return Application.loadedLevelName;}
	}
	
	public bool isGameScene(){
		return currentSceneIsGame;
	}
	
	private AsyncOperation levelBeingLoaded;
	/// <summary>
	/// Set only by loadLevelAsync around its yield; it keeps both properties above from reading
	/// levelBeingLoaded when no asynchronous load exists.
	/// </summary>
	private bool isloadingLevel = false;
	
	private Camera mainCamera = null;
	
	protected string sceneId;
	protected bool nextSceneIsGame;
	
	/// <summary>
	/// Set when a scene change is accepted and cleared in loadSceneB; while set, further
	/// changeScene events are ignored so a transition cannot be restarted midway.
	/// </summary>
	protected bool isLocked = false;
	
	
	public bool hasLevelLoaded = false;
	
	
	/// <summary>
	/// Carries the async choice across the gap between dispatching the transition event and the
	/// later parameterless loadSceneB call.
	/// </summary>
	protected bool doLoadNextSceneAsync;
	
	
	protected string commonPostLoadGameSceneEvent = "CommonGame.scene_loaded";
	public string CommonPostLoadGameSceneEvent{
		set{commonPostLoadGameSceneEvent = value;}
	}
	
    public override void init()
    {
		base.init();
		
		// Removing then re-adding leaves the facade with one empty objects subtree even if an
		// earlier one existed.
		removeItem(gameItems);
		addItem(TreeItem.createTreeItem("objects"));
    }
	
	/*
	 * Called as soon as the scene is loaded.
	 * Internal callback
	 * 
	 */
	public virtual void sceneLoaded(){
		addItem(TreeItem.createTreeItem("objects"));
		// The objects subtree was removed in loadSceneB, so it is recreated before parsing
		// registers anything into it.
		parseLevel();
		
		if (currentSceneIsGame)
			dispatchEvent(commonPostLoadGameSceneEvent);
		
		// Every scene also gets its own event named after it: for a scene "Menu" this is
		// "Menu.scene_loaded", dispatched after the common game event when the scene is a game
		// scene.
		dispatchEvent(currentSceneId + ".scene_loaded");
		getMainCamera();
	}
	
	
	/*
	 * Registers all game objects tagged as parsable.
	 * 
	 */
	private void parseLevel(){
		
		gameItems.clearAllItems();
		
		GameObject[] allParsableGameObjects = GameObject.FindGameObjectsWithTag("Parsable");
		
		foreach(GameObject parsableGameOjbect in allParsableGameObjects){
			// The prefix is the name up to the first underscore: "Door_01" gives "Door", so the
			// component sought is "GameItem_Door"; a name without underscores is used whole.
			parseObject(parsableGameOjbect, parsableGameOjbect.name.Split('_')[0]);
		}
	}
	
	public void parseObject(GameObject gameObject, string prefix){
		// Tries three sources in order: a component already on the object, a newly added component
		// of the prefixed type, and finally the base GameItem.
		GameItem gameItemScript = (GameItem)gameObject.GetComponent("GameItem_" + prefix);
		if (gameItemScript == null){
			gameItemScript = (GameItem)gameObject.AddComponent("GameItem_" + prefix);
			if (gameItemScript == null){
				gameObject.AddComponent("GameItem");
				gameItemScript = (GameItem)gameObject.GetComponent("GameItem");
			}
		}
		// The reference is registered even when no script was obtained; only the warning depends
		// on the result.
		if (!registerGameItemReference(gameObject, gameItemScript))
			Debug.LogWarning("GameItem script \"GameItem_" + prefix + "\" was not found on \"" +
			                 gameObject.name + "\" and it does not exist!");
	}
	
	/*
	 * 
	 *  Registers any arbitrary game object.
	 * @param 	A gameObject.
	 * 
	 */
	public void registerAnyObject(GameObject gameObject){
		if (gameObject == null)
			return;
		
		// Always adds a fresh base GameItem, even if the object already carries one.
		GameItem gameItemScript = (GameItem)gameObject.AddComponent(typeof(GameItem));
		
		registerGameItemReference(gameObject, gameItemScript);
	}
	
	private bool registerGameItemReference(GameObject gameObject, GameItem gameItemScript){
		TreeItem gameItemRefereceItem = TreeItem.createTreeItem(gameObject.name, "TorroNor.GameItemReference");
		// The item is created with the GameItemReference type name, which is what
		// getGameItemReference and triggerEvent later cast it to; its value holds the script.
		gameItemRefereceItem.Value.GameItem = gameItemScript;
		gameItems.addItem(gameItemRefereceItem);
		
		
		if (gameItemScript != null){
			// init receives the reference item so the script can reach its own registry entry.
			gameItemScript.init(gameItemRefereceItem);
		}
		else return false;
		
		return true;
	}
	
	
	
	/*
	 * 
	 *  Gets the currently loaded levels Camera.
	 * 
	 */
	public Camera getMainCamera(){
		// A camera destroyed by a scene change compares equal to null under UnityEngine.Object
		// equality, so after each load the cached value is replaced by a new search.
		if (mainCamera != null)
			return mainCamera;
		
		UnityEngine.Object[] allCameras = UnityEngine.Object.FindObjectsOfType(typeof(Camera));
		
		foreach (UnityEngine.Object oneCamera in allCameras){
			// Matching is by object name only; the first camera named "Main Camera" wins and is
			// also handed to the audio facade when one exists.
			if (oneCamera.name == "Main Camera"){
				mainCamera = (Camera)oneCamera;
				if (Facades<AudioFacade>.Instance != null)
					Facades<AudioFacade>.Instance.setMainCamera(mainCamera);
				break;
			}
		}
		return mainCamera;
	}
	
	
	/*
	 *
	 * Gets references to game object scripts on the current scene, if they exist.
	 * These can only be game object scripts and will not get other scripts!
	 * 
	 */
	public GameItemReference getGameItemReference(string name){
		return (GameItemReference)gameItems.getItem(name);
	}
	
	public override void receiveEvent(TreeItem treeItem){
		TreeItem eventName = treeItem.getItem("event");
		String eventString = eventName.Value.String;
		
		TreeItem gameItemName = treeItem.getItem("gameItem");
		// Events addressed to a registered object are forwarded and never reach the scene-change
		// switch below; an unknown name is only logged.
		if (gameItemName != null){
			TreeItem gameItem = gameItems.getItem(gameItemName.Value.String);
			
			if (gameItem != null){
				gameItem.receiveEvent(treeItem);
				return;
			}else{
				Debug.Log("Unable to find gameItemReference: " + gameItemName.Value.String);
				return;
			}
		}
		switch (eventString){
			case "changeScene":
				if (isLocked)
					return;
				
				
				// Reached only when no transition is pending, since isLocked stays set until
				// loadSceneB runs.
				loadSceneA(treeItem);
				break;
			case "sceneTransitionMidway":
				//destroy the scene here
				
				loadSceneB();
				break;
			case "onLevelWasLoaded":
				sceneLoaded();
				break;
			default:
				break;
		}
	}
	
	public virtual void loadSceneA(TreeItem treeItem){
        TreeItem game = treeItem.getItem("game");
        TreeItem scene = treeItem.getItem("scene");
        TreeItem sceneEvent = treeItem.getItem("postEvent");
		TreeItem doLoadAsync = treeItem.getItem("doLoadAsync");
		
		
        // Missing children fall back to a non-game scene, no transition event (so loading starts
        // at once) and asynchronous loading; the "postEvent" child is what gets passed as the
        // transition event.
        loadSceneA(scene.Value.String, 
            game != null ? game.Value.Bool : false, 
			sceneEvent != null ? sceneEvent.Value.String : "",
			doLoadAsync != null ? doLoadAsync.Value.Bool : true);
	}
	
	
	
	/*
	 * This function is a wrapper for the scene id and whether the game is invoking a game scene.
	 * It is a default invoker, and parameters will be taken from here rather than a TreeItem.
	 * @param sceneId 	The id of the scene that the game will travel to next.
	 * @param isGame 	Determines whether the game scene facade will be invoked after and if common sound fx should be dispatched after
	 * 
	 */
	public virtual void loadSceneA(string sceneId, bool isGame){
        loadSceneA(sceneId, isGame, "", true);
	}
	
	/*
	 * This function is a wrapper for the scene id and whether the game is invoking a game scene and whether the scene should be loaded asynchronously..
	 * It is a default invoker, and parameters will be taken from here rather than a TreeItem.
	 * @param sceneId 	The id of the scene that the game will travel to next.
	 * @param isGame 	Determines whether the game scene facade will be invoked after and if common sound fx should be dispatched after
	 * @param doLoadAsync	Whether or not to load the level asynchronously or not.
	 */
	public virtual void loadSceneA(string sceneId, bool isGame, bool doLoadAsync){
		loadSceneA(sceneId, isGame, "", doLoadAsync);
	}
	
	/*
	 * This function stores the next scene and either dispatches the transition event or loads the scene directly.
	 * @param sceneId 	The id of the scene that the game will travel to next.
	 * @param isGame 	Determines whether the game scene facade will be invoked after and if common sound fx should be dispatched after
	 * 
	 */
	public virtual void loadSceneA(string sceneId, bool isGame, string preEventName, bool doLoadAsync){
		
		this.sceneId = sceneId;
		nextSceneIsGame = isGame;
		
		
		isLocked = true;
		
		Debug.Log("GAME SCENE FACADE: Loading new scene [" + sceneId + "]");
		
		// A non-empty event name means something else runs a transition first and must later send
		// "sceneTransitionMidway" to reach loadSceneB; an empty name skips that and loads
		// immediately.
		if (preEventName.Length > 0){
			doLoadNextSceneAsync = doLoadAsync;
			dispatchEvent(preEventName);
		}else{
            Debug.Log("GAME SCENE FACADE: No Scene transition event specified. Skipping directly to loading the scene.");
			loadSceneB(doLoadAsync);
		}
		
	}
	
	public void loadSceneB(){
		loadSceneB(doLoadNextSceneAsync);
	}
	
	public virtual void loadSceneB(bool doLoadAsync){
		// Clears the lock taken in loadSceneA, so the next changeScene is accepted from here on,
		// even while the level is still loading.
		isLocked = false;
		
		
		removeItem(getItem("objects"));
		// The game flag becomes current only here, so isGameScene keeps reporting the old scene
		// during a transition.
		currentSceneIsGame = nextSceneIsGame;
		
		hasLevelLoaded = false;
		if (doLoadAsync){
			// The coroutine is hosted by FacadeManager.kickStart; LevelLoadOperationIsDone and
			// LevelLoadProgress track it until it ends.
			FacadeManager.kickStart.StartCoroutine(loadLevelAsync(sceneId));
		}else{
			Application.LoadLevel(sceneId);	
		}
		
	}

	private IEnumerator loadLevelAsync(string sceneId) {
		isloadingLevel = true;
		levelBeingLoaded = Application.LoadLevelAsync(sceneId);
		// Resumes only once the AsyncOperation completes, so isloadingLevel stays true for the
		// whole load.
		yield return levelBeingLoaded;
		isloadingLevel = false;
	}
	
	
	public void triggerEvent(GameObject caller, string eventType, Type type){
		
		foreach (TreeItem gameItem in gameItems.items){
			GameItemReference oneGameItem = gameItem as GameItemReference;
			GameItem gameItemScript = oneGameItem.Value.GameItem;
			// Matches when the script's runtime type is the given type or derives from it; objects
			// without an OnSceneEvent handler are skipped silently through DontRequireReceiver.
			if (type.IsAssignableFrom(gameItemScript.GetType())){
				gameItemScript.gameObject.SendMessage("OnSceneEvent", new GameSceneEvent(caller, eventType), SendMessageOptions.DontRequireReceiver );
			}
		}
	}
	
	public void triggerEvent(GameObject caller, string eventType, GameObject[] items){
		foreach (GameObject item in items){
			// Unlike the overload above, this sends to the given objects whether or not they are
			// registered.
			item.SendMessage("OnSceneEvent", new GameSceneEvent(caller, eventType), SendMessageOptions.DontRequireReceiver );
		}
	}

}
}
