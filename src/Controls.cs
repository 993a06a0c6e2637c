using UnityEngine;
using System.Collections.Generic;

namespace TorroNor{
	// CALLBACK CLASS //
	// Saves return function and associated keycode
	public class CallbackPair{
		public KeyCode  key;
		public Controls.ReturnFunction methodToCall;
		public bool doRemove;
		public CallbackPair(KeyCode key, Controls.ReturnFunction methodToCall){
			this.key = key;
			this.methodToCall = methodToCall;
		}
	}

	public class Controls : TreeItem {
        public delegate void ReturnFunction();

		// COMMAND DEFINATION //
		// Define key mappings for user commands
		public static KeyCode[] UP = new KeyCode[]{KeyCode.W, KeyCode.UpArrow};
		public static KeyCode[] DOWN = new KeyCode[]{KeyCode.S, KeyCode.DownArrow};
		public static KeyCode[] LEFT = new KeyCode[]{KeyCode.A, KeyCode.LeftArrow};
		public static KeyCode[] RIGHT = new KeyCode[]{KeyCode.D, KeyCode.RightArrow};
		public static KeyCode[] ACTION = new KeyCode[]{KeyCode.Space, KeyCode.Return};
		public static KeyCode[] ALT_ACTION = new KeyCode[]{KeyCode.LeftShift, KeyCode.RightShift};
		public static KeyCode[] ESC = new KeyCode[]{KeyCode.Escape, KeyCode.Backspace, KeyCode.Pause};

		// SINGLETON PATTERN //
		static Controls _instance;
		public static Controls Instance{ get{ return createInstance(); } }

		// Attributes
		List<CallbackPair> callbackMethods = new List<CallbackPair>();
		List<CallbackPair>  callbackMethodsToAdd = new List<CallbackPair>(); // Prevent loop overruns
		
		// Attributes
		List<KeyCode> keysTracked = new List<KeyCode>(); // Tracks all keys that have a callback on release set
		List<KeyCode> lastKeysDown = new List<KeyCode>(); // Tracks all keys that are currently down

		public Controls(){
			_instance = this;
			if(Debug.isDebugBuild){ Debug.Log("Controls has been created."); }
		}
		
		// STATIC CREATION METHOD
		public static Controls createInstance(){
			Controls instance = _instance != null ? _instance : new Controls();
			_instance = instance;
			return instance;
		}

		public void update(){
			// Remove items
			for(int i = 0; i < callbackMethods.Count; i++){
				if(callbackMethods[i].doRemove == true){
					callbackMethods.RemoveAt(i);
					i--;
				}
			}

			// Check lastKeysDown for input keyUp
			foreach(KeyCode key in lastKeysDown){
				if(Input.GetKey(key) == false){ // User removed key
					callCallbackMethodsFor(key);
				}
			}

			// Reset last keys down to avoid overloads
			if(lastKeysDown.Count > 0){
				lastKeysDown.Clear();
			}

			// Check keysTracked for input key down
			if(Input.anyKey){
				foreach(KeyCode key in keysTracked){
					if(Input.GetKey(key)){
						lastKeysDown.Add(key);
					}
				}
			}

			// Add items
			int count = callbackMethodsToAdd.Count;
			for(int i = 0; i < count; i++){
				callbackMethods.Add(callbackMethodsToAdd[0]);
				callbackMethodsToAdd.RemoveAt(0);
			}


		}

		// ADD CALLBACK
		public void addCallbackOnUserCommandEnd(KeyCode[] keys, ReturnFunction returnFunction){
			foreach(KeyCode key in keys){
				addCallbackOnUserCommandEnd(key, returnFunction);
			}
		}

		public void addCallbackOnUserCommandEnd(KeyCode key, ReturnFunction returnFunction){
			callbackMethodsToAdd.Add(new CallbackPair(key, returnFunction));
			if(keysTracked.Contains(key) == false){
				keysTracked.Add(key);
			}
		}

		// REMOVE CALLBACK
		public void removeCallbackOnUserCommandEnd(KeyCode key, ReturnFunction	returnFunction){
			for(int i = 0; i < callbackMethods.Count; i++){
				if((callbackMethods[i].key == key) && (callbackMethods[i].methodToCall == returnFunction)){
					callbackMethods[i].doRemove = true;
				}
			}
		}
		
		public void removeCallbackOnUserCommandEnd(KeyCode[] keys, ReturnFunction	returnFunction){
			foreach(KeyCode key in keys){
				removeCallbackOnUserCommandEnd(key, returnFunction);
			}
		}

		// CALLBACK CALL //
		void callCallbackMethodsFor(KeyCode key){
			foreach(CallbackPair pair in callbackMethods){
				if(pair.key == key){
					pair.methodToCall();
				}
			}
		}

		// QUERY COMMAND STATE //
		public bool isUserCommandActive(KeyCode[] keys){ // GET ANY
			foreach(KeyCode key in keys){
				if(isUserCommandActive(key)){ return true; }
			}
			return false;
		}

		public bool isUserCommandActive(KeyCode key){
			return Input.GetKey(key);
		}
	}
}
