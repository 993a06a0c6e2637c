/*
 * Creates a child object under a parent with its own AudioSource, loads the clip and loop flag,
 * and starts playback at once; the public fields let callers stop and destroy it later.
 */
using UnityEngine;


namespace TorroNor {
	public class AudioClipSource {
		
		public string audioClipName;
		public GameObject audioClipHolder;
		public AudioSource audioSource;
		
		public AudioClipSource(GameObject parent, AudioClip clipToPlay, bool doLoop){
			audioClipName = clipToPlay.name;
			audioClipHolder = new GameObject();
			audioClipHolder.name = "Secondary Audio Source [" + clipToPlay.name + "]";
			audioClipHolder.transform.position = parent.transform.position;
			audioClipHolder.transform.parent = parent.transform;
			Vector3 holderPos = audioClipHolder.transform.localPosition;
			// Shifts local z by a random 0 to 0.1 units.
			holderPos.z += Random.value * 0.1f;
			audioClipHolder.transform.localPosition = holderPos;
			audioSource = audioClipHolder.AddComponent<AudioSource>();
			audioSource.clip = clipToPlay;
			audioSource.loop = doLoop;
			audioSource.Play();
			
		}
	}
}
