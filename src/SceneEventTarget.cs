/*
 * Inspector-serialisable list of receiver GameObjects and the event name sent to them.
 */
using System;
using UnityEngine;

namespace TorroNor
{
	[Serializable]
	public class SceneEventTarget
	{
		public GameObject[] receivers;
		public string eventToSend = "";
		
		public SceneEventTarget ()
		{
		}
	}
}
