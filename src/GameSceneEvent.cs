/*
 * Carries the GameObject that raised a scene event and its event-type name.
 */
using UnityEngine;
using TorroNor;

namespace TorroNor {	
	public class GameSceneEvent {
		public GameObject caller;
		public string eventType;
		public GameSceneEvent(GameObject _caller, string _eventType) {
			caller = _caller;
			eventType = _eventType;
		}
	}
}
