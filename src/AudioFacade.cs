/*
 * Keeps a name-searchable list of clips and plays them through the main camera: looping music on a
 * child "Primary Music Source", one-shot effects on the camera's own AudioSource, and extra
 * tracked clips on spawned child objects. The camera sources are bound lazily on the first play or
 * stop request, so playback calls made before a main camera exists return quietly. Volume and mute
 * settings live in child tree items created by init, which must run before the volume properties
 * are used. Mute only sets fade flags; update must be called repeatedly to move the global
 * listener volume toward 0 or 1.
 */
using UnityEngine;
using System.Collections.Generic;


namespace TorroNor {
	public class AudioFacade : TreeItem {
		
		/// <summary>
		/// Change in AudioListener.volume per update call; a full fade from 1 to 0 takes 20 calls.
		/// </summary>
		private static float FADE_SPEED = 0.05f;
		
		/// <summary>
		/// Library for every play-by-name call; it stays null until addAudio or addClip runs, and
		/// each lookup returns early while it is null.
		/// </summary>
		private List<AudioClip> allAudio;
		/// <summary>
		/// Spawned sources from PlayNewSecondaryClip; Stop and StopAll destroy their objects and
		/// drop them from this list.
		/// </summary>
		private List<AudioClipSource> secondaryClips;
		
		private AudioSource primaryAudioSource;
		private AudioSource primaryMusicSource;
		private AudioListener primaryAudioListener;
		
		private TreeItem musicVolumeTreeItem;
		private TreeItem sfxVolumeTreeItem;
		private TreeItem muteTreeItem;
	
		/// <summary>
		/// Fade direction flags set by setMute and cleared by update once the volume reaches its
		/// bound.
		/// </summary>
		private bool isDecrementingMasterVolume;
		private bool isIncrementingMasteVolume;
		
		public float musicVolume {
			get { return this.musicVolumeTreeItem.Value.Float; }
			// Goes through setMusicVolume, which clamps the value and writes it to the music
			// source, so a music source must already be bound.
			set {
				setMusicVolume( value );
			}
		}
		public float sfxVolume {
			get { return this.sfxVolumeTreeItem.Value.Float; }
			// Unlike music volume, this is neither clamped nor pushed to a source; PlaySFX reads
			// it as each effect starts.
			set {
				this.sfxVolumeTreeItem.Value.Float = value;
			}
		}
		public bool isMute {
			get { return this.muteTreeItem.Value.Bool; }
			set {
				setMute( value );
			}
		}
		
		#region Setup/Update

		public AudioFacade() {
		}
		
		public override void init() {
			secondaryClips = new List<AudioClipSource>();
			
			// Stored settings are reused when the items already exist; otherwise defaults are
			// created.
			muteTreeItem = getItem( "isMute" );
			if( muteTreeItem == null ) {
				muteTreeItem = addItem( TreeItem.createTreeItem( "isMute" ) );
				muteTreeItem.Value.Bool = false;
				muteTreeItem.Value.isDirty = false;
			} else {
				// A stored mute state restarts the matching fade; setMute touches only the mute
				// item, so it works before the volume items are looked up.
				setMute( muteTreeItem.Value.Bool );
			}
			
			sfxVolumeTreeItem = getItem( "sfxVolume" );
			if( sfxVolumeTreeItem == null ) {
				sfxVolumeTreeItem = addItem( TreeItem.createTreeItem( "sfxVolume" ) );
				sfxVolumeTreeItem.Value.Float = 0.5f;
				sfxVolumeTreeItem.Value.isDirty = false;
			}
			
			musicVolumeTreeItem = getItem( "musicVolume" );
			if( musicVolumeTreeItem == null ) {
				musicVolumeTreeItem = addItem( TreeItem.createTreeItem( "musicVolume" ) );
				musicVolumeTreeItem.Value.Float = 0.5f;
				musicVolumeTreeItem.Value.isDirty = false;
			}
			
			
		}

		
		/// <summary>
		/// Merges clips into the library, skipping any already present by reference; a null array
		/// is ignored and the list is created on first use.
		/// </summary>
		public void addAudio(AudioClip[] audioArray) {
			if( audioArray == null ) {
			
				return;
				
			}
			
			if( allAudio == null ) {
				
				allAudio = new List<AudioClip>();
				
			}
			
			foreach( AudioClip audioClip in audioArray ) {
				if( allAudio.Contains( audioClip ) == false ) {
					allAudio.Add( audioClip );
				}
			}

		}

		public void addClip( AudioClip clip ) {
			
			if( allAudio == null ) {
				
				allAudio = new List<AudioClip>();
				
			}
			
			if( allAudio.Contains( clip ) == false ) {
				allAudio.Add( clip );
			}
		}
		
		/// <summary>
		/// Dispatches on the child "event" string, which must exist; StopMusic stops the clip named by
		/// the event's clipId, StopAll stops every source, and unknown strings fall through with no
		/// action.
		/// </summary>
		public override void receiveEvent( TreeItem eventTreeItem ) {
			
			string eventString = eventTreeItem.getItem( "event" ).Value.String;
			
			
			if( Debug.isDebugBuild ) {
				Debug.Log( "AUDIO FACADE: Received event [" + eventTreeItem.getId() + "], type [" + eventString + "]" );
			}
			switch( eventString ) {
				case "PlayMusic":
					PlayMusic( eventTreeItem );
					break;
				case "PlaySFX":
					PlaySFX( eventTreeItem );
					break;
				case "StopMusic":
					Stop( eventTreeItem );
					break;
				case "StopAll":
					StopAll();
					break;
			}
		}
		

		/// <summary>
		/// Clamps to the range 0.02 to 1 before saving, so -1 becomes 0.02 and 1.5 becomes 1; the
		/// stored music volume, which an effects source is bound at, stays nonzero.
		/// </summary>
		public void setMusicVolume( float volume ) {
			
			// Clamp
			volume = Mathf.Min( 1, Mathf.Max( 0.02f, volume ) );
			
			// Save
			musicVolumeTreeItem.Value.Float = volume;
			
			// Apply
			primaryMusicSource.volume = volume;
		}
		
		
		// Exactly what it sounds like
		public void setMute( bool isMute ) {
			muteTreeItem.Value.Bool = isMute;
			// Volume is not changed here; the two flags are always opposite, so later update calls
			// fade toward 0 when muted or toward 1 when unmuted.
			isDecrementingMasterVolume = isMute;
			isIncrementingMasteVolume = !isMute;
		}
		
		/// <summary>
		/// Must be called repeatedly, for example once per frame. Each call moves
		/// AudioListener.volume by FADE_SPEED and clamps it; starting from 0.5, it takes 10 calls
		/// to reach either bound, after which the active flag clears.
		/// </summary>
		public void update() {
			if( isDecrementingMasterVolume && AudioListener.volume > 0 ) {
				
				AudioListener.volume = Mathf.Max( 0, AudioListener.volume - FADE_SPEED );
				isDecrementingMasterVolume = AudioListener.volume != 0;
				
			}
			
			if( isIncrementingMasteVolume && AudioListener.volume < 1 ) {
				AudioListener.volume = Mathf.Min( 1, AudioListener.volume + FADE_SPEED );
				isIncrementingMasteVolume = AudioListener.volume != 1;
			}
		}
		#endregion

		#region Audio Setup
		
		// Checks to see if there is an audio source set and then checks if the main camera has been setup.  If the main camera
		//  is not set the audio source will be null and no audio will be played.
		private bool getPrimaryAudioSource() {
			
			// We need an audio source that we can play the music through, so we use the camera.
			if( primaryAudioSource == null ) {
				
				// The first request made after a main camera exists attaches the listener and both
				// sources to that camera.
				Camera mainCamera = Facades<GameSceneFacade>.Instance.getMainCamera();
				
				if( mainCamera != null ) {
					
					setMainCamera( mainCamera );
					
				} else {
					
					Debug.LogWarning( "AudioFacade: Main Camera was null." );
					
					return false;
					
				}
			}
			return true;
		}
		
		// Use this function to set the AudioListener and AudioSource to audio output 
		//  for Music and SFX.  They're set off the main camera.  "GameSceneFacade.getMainCamera()"
		//	is generally used to call this function as well as setPrimary*.  This is to make sure the
		//  Music and SFX are playing from the main camera.
		public void setMainCamera( Camera mainCamera ) {
			
			setPrimaryAudioListener( mainCamera.gameObject );
			setPrimaryAudioSource( mainCamera.gameObject );
			
		}

		public void setPrimaryAudioListener( GameObject gameObject ) {
			
			// An existing listener is reused, so the camera never gets a second one.
			primaryAudioListener = gameObject.GetComponent<AudioListener>();
			if( primaryAudioListener == null ) {
				primaryAudioListener = gameObject.AddComponent<AudioListener>();
			}
			
		}

		// This function will automatically setup the primary audio source object, and automatically create a music source as a child of this object.
		public void setPrimaryAudioSource( GameObject gameObject ) {
			
			// Audio Source
			Transform musicSourceHolder = gameObject.transform.FindChild( "Primary Music Source" );
			
			// Reusing the named child keeps repeated calls from stacking extra music holders.
			if( musicSourceHolder == null ) {
				musicSourceHolder = new GameObject().transform;
				musicSourceHolder.gameObject.name = "Primary Music Source";
				musicSourceHolder.transform.position = gameObject.transform.position;
				musicSourceHolder.parent = gameObject.transform;
			}
			
			primaryMusicSource = musicSourceHolder.audio;
			if( primaryMusicSource == null ) {
				primaryMusicSource = musicSourceHolder.gameObject.AddComponent<AudioSource>();
			}
			setPrimaryMusicSource( primaryMusicSource );
			
			// SFX Source in parent
			primaryAudioSource = gameObject.GetComponent<AudioSource>();
			if( primaryAudioSource == null ) {
				primaryAudioSource = gameObject.AddComponent<AudioSource>();
			}
     		
			// Resolves to the AudioSource overload, which sets the volume and turns looping off.
			setPrimaryAudioSource( primaryAudioSource );
			
		}

		public void setPrimaryAudioSource( AudioSource audioSource ) {
			primaryAudioSource = audioSource;
			// The effects source starts at the music volume; PlaySFX divides by the source's volume
			// to cancel this out.
			primaryAudioSource.volume = musicVolume;
			primaryAudioSource.loop = false;
		}
		
		public void setPrimaryMusicSource( AudioSource audioSource ) {
			primaryMusicSource = audioSource;
			primaryMusicSource.volume = musicVolume;
			primaryMusicSource.loop = true;
		}
		
		public void setPrimaryAudioListener( AudioListener audioListener ) {
			primaryAudioListener = audioListener;
		}
		
		/// <summary>
		/// Switches the source to the named clip and restarts it, but leaves the source untouched
		/// when that clip is already assigned, so repeated calls do not restart the track.
		/// </summary>
		public void setMusicClipOn( AudioSource source, string musicId ) {
			if( allAudio == null )
				return;
			
			foreach( AudioClip clip in allAudio ) {
				if( clip != null && musicId == clip.name ) {
					if( source.clip == clip )
						break;
					source.clip = clip;
					source.volume = musicVolume;
					source.Play();
					break;
				}
			}
			
		}

		public void setSFXClipOn( AudioSource source, string clipId ) {
			if( allAudio == null )
				return;
			
			float sfxVol;
			foreach( AudioClip clip in allAudio ) {
				if( clip != null && clipId == clip.name ) {
				// PlayOneShot multiplies its scale by the source volume, so dividing by that
				// volume makes the effect heard at sfxVolume: with a source at 0.5 and sfxVolume
				// 0.5, the scale is 1 and the heard volume is 0.5. The loop does not stop at the
				// first match, so every clip with that name plays.
				sfxVol = (source.volume == 0)? 0 : ( 1 / source.volume ) * this.sfxVolume;
				source.PlayOneShot(clip, sfxVol );
				}
			}
		}
		
		/// <summary>
		/// Returns the first clip with exactly this name, or null when there is no match or no
		/// library.
		/// </summary>
		public AudioClip getClip( string Id ) {
			
			if( allAudio == null ) {
				return null;
			}
			
			foreach( AudioClip clip in allAudio ) {
				if( clip != null && (Id == clip.name )) {
					return clip;
				}
			}
			return null;
		}
		#endregion

		#region Play/Stop Audio
		
		/// <summary>
		/// A true "game" flag suppresses the request, and a missing flag counts as false; the
		/// "musicName" item must exist whenever music is played.
		/// </summary>
		public void PlayMusic( TreeItem playEvent ) {
			
			// Do nothing if trees are already playing
			TreeItem gameFlagItem = playEvent.getItem( "game" );
			if( gameFlagItem == null
			|| gameFlagItem.Value.Bool == false ) {
				PlayMusic( playEvent.getItem( "musicName" ).Value.String );
			}
		}

		public void PlayMusic( string audioName ) {
			
			if( getPrimaryAudioSource() == false )
				return;
			
			if( allAudio == null ) {
				return;
			}
			
			// The loop does not stop at the first match, so with duplicate names the last matching
			// clip is left playing.
			foreach( AudioClip clip in allAudio ) {
				
				if( clip != null && clip.name == audioName ) {
					
					PlayMusic( clip );
				}
			}
		}
		
		/// <summary>
		/// Needs a bound music source. Unlike setMusicClipOn, it always restarts playback, even
		/// when the same clip is already playing.
		/// </summary>
		public void PlayMusic( AudioClip music ) {
			primaryMusicSource.clip = music;
			primaryMusicSource.volume = musicVolume;
			primaryMusicSource.loop = true;
			primaryMusicSource.Play();
			
		}
		
		
		public void PlaySFX( TreeItem playEvent ) {
			PlaySFX( playEvent.getItem( "SFXName" ).Value.String );
		}
		
		/// <summary>
		/// Plays only the first name match and logs a warning when nothing matches.
		/// </summary>
		public void PlaySFX( string audioName ) {
			
			if( getPrimaryAudioSource() == false )
				return;
			
			if( allAudio == null ) {
				return;
			}
			
			foreach( AudioClip clip in allAudio ) {
				
				if( clip != null && clip.name == audioName ) {
					
					PlaySFX( clip );
					return;
				}
			}

			Debug.LogWarning( "AudioFacade: Unable to find clip [" + audioName + "]" );
			
		}
		
		public void PlaySFX( AudioClip sfx ) {
			
			
			// Same compensation as setSFXClipOn, using the effects source's volume, which it was
			// given when bound: a source at 0.5 and sfx 0.8 give a scale of 1.6, heard as 0.8.
			float sfxVol = (primaryAudioSource.volume == 0)? 0 : ( 1 / primaryAudioSource.volume ) * sfxVolume;
			primaryAudioSource.PlayOneShot( sfx, sfxVol );
			
		}
		
		/// <summary>
		/// Starts an extra clip on its own child of the effects source's object and tracks it for
		/// Stop. It refuses a name already set on the effects source, the music source or any
		/// tracked secondary clip; with duplicate names in the library, the last match is used.
		/// </summary>
		public void PlayNewSecondaryClip( string clipId, bool doLoop ) {
			
			if( getPrimaryAudioSource() == false 
			|| allAudio == null ) {
				return;
			}
			
			if( primaryAudioSource.clip != null
			&& (primaryAudioSource.clip.name == clipId)) {
				Debug.LogWarning( "Clip [" + clipId + "] is already playing." );
				return;
			}
			
			if( primaryMusicSource.clip != null
			&& (primaryMusicSource.clip.name == clipId)) {
				Debug.LogWarning( "Clip [" + clipId + "] is already playing." );
				return;
			}
			
			// Is it in the secondary list
			for( int i=0; i<secondaryClips.Count; i++ ){
				if( secondaryClips[i].audioSource.clip != null
				&& secondaryClips[i].audioClipName == clipId) {
					Debug.LogWarning( "Clip [" + clipId + "] is already playing." );
					return;
				}
			}
			
			// Does the clip exist?
			AudioClip clipToPlay = null;
			foreach( AudioClip clip in allAudio ) {
				if(clip != null
				&& clip.name == clipId) {
					clipToPlay = clip;
				}
			}
			
			if( clipToPlay == null )
				return;
			
			AudioClipSource secondaryClipSource = new AudioClipSource( primaryAudioSource.gameObject, clipToPlay, doLoop );
			
			// Add clip to secondary list
			secondaryClips.Add( secondaryClipSource );
			
		}
		
		
		/// <summary>
		/// Unlike Stop(string), this returns without binding when no sources are bound yet, and it
		/// ignores events that have no "clipId" item.
		/// </summary>
		public void Stop( TreeItem stopEvent ) {
			
			// make sure audio source is person;y -otherwise we'll just ignore this function call
			// Can't think of a good reason for the audio source to be null, but I'd honestly rather have the game not crash with an audio issue
			TreeItem stopClipIdReferenceTree = stopEvent.getItem( "clipId" );
			if( primaryAudioSource == null
			|| stopClipIdReferenceTree == null ) {
				return;
			}
			
		    Stop( stopClipIdReferenceTree.Value.String );
		}
		
		/// <summary>
		/// Stops each primary source whose clip has this name, then destroys only the first tracked
		/// secondary clip with it; the early return means RemoveAt never shifts the loop index
		/// mid-scan.
		/// </summary>
		public void Stop( string stopClipId ) {
			
			if( getPrimaryAudioSource() == false )
				return;
			
			// Stop primary sfx or music track
			if( primaryAudioSource.clip != null
			&& primaryAudioSource.clip.name == stopClipId ) {
				primaryAudioSource.Stop();
			}
			
			if( primaryMusicSource.clip != null
			&& primaryMusicSource.clip.name == stopClipId ) {
				primaryMusicSource.Stop();
			}
			
			// Search for clip with matching name on secondary source, and then stop it.
			for( int i=0; i<secondaryClips.Count; i++ ){
				
				if( secondaryClips[i].audioClipName == stopClipId ){
					
					secondaryClips[i].audioSource.Stop();
					GameObject.Destroy( secondaryClips[i].audioClipHolder );
					secondaryClips.RemoveAt( i );
					return;
				}
				
			}

		}
		
		/// <summary>
		/// Does nothing until sources are bound. Every holder is destroyed before the list is
		/// cleared, so no tracked object is left behind.
		/// </summary>
		public void StopAll() {
			
			if( primaryAudioSource == null )
				return;
			
			primaryAudioSource.Stop();
			primaryMusicSource.Stop();
			for( int i=0; i<secondaryClips.Count; i++ ) {
				secondaryClips[i].audioSource.Stop();
				GameObject.Destroy( secondaryClips[i].audioClipHolder );
				
			}
			
			secondaryClips.Clear();
			
		}
		
		#endregion
	}
}
