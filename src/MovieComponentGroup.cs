/*
 * Runs a group's background through up to three movie phases. Showing the group from NOT_PLAYING
 * starts the intro if one was added; the children stay hidden until introComplete reveals them and
 * moves on to the main loop, which restarts itself each time it finishes. Without an intro, the
 * children show at once and the loop starts directly. Hiding a group that has an outro plays the
 * outro over hidden children, and isVisible is cleared when outroComplete fires. Each phase's
 * callback from addMovie runs at the end of that phase.
 */
using UnityEngine;

namespace TorroNor
{
	public class MovieComponentGroup : DisplayObject // Use Alpha to fade, Color for tinting
	{	
		/// <summary>
		/// NOT_PLAYING means no movie is drawn; the group draws its style background instead.
		/// </summary>
		public EMovieState currentState; // Use to track intro, mainloop or outro and use the relevant textures
				
		protected bool hasIntro;
		protected bool hasMainLoop;
		protected bool hasOutro;
		
		private ReturnFunction onIntroComplete;
		private ReturnFunction onMainLoopComplete;
		private ReturnFunction onOutroComplete;
		
		private MovieTextureInfo introMovie;
		private MovieTextureInfo mainLoopMovie;
		private MovieTextureInfo outroMovie;
		
		private int introMovieDelayFrames;
		private int mainLoopDelayFrames;
		private int outroDelayFrames;
		
		public virtual void addMovie(EMovieState stateToAdd, string movieName)
		{
			addMovie(stateToAdd, movieName, null, 0);
		}
		
		public virtual void addMovie(EMovieState stateToAdd, string movieName, ReturnFunction onMovieComplete)
		{
			addMovie(stateToAdd, movieName, onMovieComplete, 0);
		}
		
		public virtual void addMovie(EMovieState stateToAdd, string movieName, int delayFrames)
		{
			addMovie(stateToAdd, movieName, null, delayFrames);
		}
		
		
		/// <summary>
		/// The movie size comes from containingBox, so the box must be set before adding a movie. A
		/// second call for the same state replaces the earlier movie, callback and delay. Only the
		/// main loop requests its movie from MovieTextureManager with true as the third argument.
		/// </summary>
		public virtual void addMovie(EMovieState stateToAdd, string movieName, ReturnFunction onMovieComplete, int delayFrames)
		{			
			switch (stateToAdd)
			{
				case(EMovieState.INTRO):
					hasIntro = true;
					onIntroComplete = onMovieComplete;
					introMovieDelayFrames = delayFrames;
					introMovie = MovieTextureManager.getMovie(movieName, new Vector2(containingBox.width, containingBox.height), false);
				break;
				
				case(EMovieState.MAIN_LOOP):
					hasMainLoop = true;
					onMainLoopComplete = onMovieComplete;
					mainLoopDelayFrames = delayFrames;
					mainLoopMovie = MovieTextureManager.getMovie(movieName, new Vector2(containingBox.width, containingBox.height), true);
				break;
				
				case(EMovieState.OUTRO):
					hasOutro = true;
					onOutroComplete = onMovieComplete;
					outroDelayFrames = delayFrames;
					outroMovie = MovieTextureManager.getMovie(movieName, new Vector2(containingBox.width, containingBox.height), false);
				break;
			}
		}
		
		public virtual void startIntro()
		{
			if (!hasIntro) return;
			
			// introComplete is passed to playMovie as the finish callback, along with the delay in
			// frames, so control continues in introComplete.
			introMovie.playMovie(introComplete, introMovieDelayFrames);
			currentState = EMovieState.INTRO;
			
			// Looping through all child objects
			foreach (DisplayObject dispObj in displayChildren)
			{								
				dispObj.setVisiblity(false);
			}
		}
		
		public virtual void introComplete()
		{
			// Looping through all child objects
			foreach (DisplayObject dispObj in displayChildren)
			{								
				dispObj.setVisiblity(true);
			}
			
			introMovie.stopMovie(); // unloads the texture
			
			// The caller's callback runs after the children are shown but before the main loop
			// starts.
			if (onIntroComplete != null) onIntroComplete();
			
			startMainLoop();
		}
		
		public virtual void startMainLoop()
		{
			// Without a main loop the group rests in NOT_PLAYING, so onGUI falls back to its style
			// background.
			if (!hasMainLoop) 
			{
				currentState = EMovieState.NOT_PLAYING;
				return;
			}
			
			Debug.Log("MovieComponentGroup: Main loop started");
			mainLoopMovie.playMovie(mainLoopComplete,mainLoopDelayFrames);
			currentState = EMovieState.MAIN_LOOP;
		}
		
		public virtual void mainLoopComplete()
		{
			if (onMainLoopComplete != null) onMainLoopComplete();
			
			// Each completion restarts the loop, so onMainLoopComplete fires once per pass.
			startMainLoop(); // Loop again
		}
		
		public virtual void startOutro()
		{
			if (!hasOutro) return;
			
			outroMovie.playMovie(outroComplete, outroDelayFrames);
			currentState = EMovieState.OUTRO;
			
			// Looping through all child objects
			foreach (DisplayObject dispObj in displayChildren)
			{								
				dispObj.setVisiblity(false);
			}
		}
		
		public virtual void outroComplete()
		{
			// This is the only place where hiding through an outro clears isVisible, after the
			// outro has played.
			isVisible = false;
			currentState = EMovieState.NOT_PLAYING; // At rest, so showing again plays the intro and loop
			
			outroMovie.stopMovie(); // Unloads the texture
			
			if (onOutroComplete != null)onOutroComplete();
		}
		
		/// <summary>
		/// On the first call where the parent screen has a localisation item, this group's
		/// localisation item is looked up by name from it.
		/// </summary>
		public override void setVisiblity(bool isShowing)
		{
			// Greedy population of related localisation group
			if (localisationGroup == null && parentScreen.localisationScreen != null)
			{
				localisationGroup = parentScreen.localisationScreen.getItem(name);
			}
			
			
			// Hiding a visible group either hands off to the outro, which leaves isVisible true so
			// the outro keeps drawing, or stops the loop movie and hides itself and the children at
			// once.
			if (isVisible && !isShowing) // Hiding the component?
			{	
				if (hasOutro) 
				{
					startOutro(); // Leads to internal hiding, via outroComplete
				}
				else
				{
									
				// Stop any movies
				if (hasMainLoop) mainLoopMovie.stopMovie();
				
				// Now internally hide
				currentState = EMovieState.NOT_PLAYING;
				isVisible = false;
				
				// Looping through all child objects
				foreach (DisplayObject dispObj in displayChildren)
				{								
					dispObj.setVisiblity(isShowing);
				}
				} 
				
			}
			else
			{
				isVisible = isShowing; // Going to fall through with the rest logic
			}
				
			// Showing starts playback only from rest; a group already in a movie phase keeps
			// playing that phase.
			if ( (isShowing) && (currentState == EMovieState.NOT_PLAYING))  // set up internal state and relevant actions
			{
				if (hasIntro)
				{
					startIntro();
					
				}else{
					foreach (DisplayObject dispObj in displayChildren)
					{								
						dispObj.setVisiblity(isShowing);
					}
						
					if (hasMainLoop)
					{
						startMainLoop();
					}
					else
					{
						currentState = EMovieState.NOT_PLAYING;
					}
				}
			}
			
			

		}
		
		
		public override void onGUI() 
		{
			if (!isVisible) return;
			
			if (gSkin == null)
			{
				
				if (skinPath.Length >0)
				{
					TreeItem skin = FacadeManager.Instance.getItem(skinPath);
					
					if (skin != null) // Sometimes get called before GUISkin item is ready
					{
						gSkin = FacadeManager.Instance.getItem(skinPath).Value.GUISkin;
					}
				}
				
				if (gSkin == null)
				{
					gSkin = GUI.skin; // Default, use the current Unity skin
				}
			}

			Color c = GUI.color;
			
			if (currentAlpha != c.a) setGUIAlpha(currentAlpha); // Change the GUI alpha before drawing this item
			
			GUI.skin = gSkin;
		
			// With no movie running, the group draws its style as a background; otherwise the
			// current phase's movie frame fills the group.
			if ( currentState == EMovieState.NOT_PLAYING)
			{
				GUI.BeginGroup(containingBox, " ", guiStyleName);
			}
			else
			{
				GUI.BeginGroup(containingBox);
				
				// Now draw the current state movie.
				
				if (currentState == EMovieState.INTRO)
				{
					introMovie.onGUI();
				}else if (currentState == EMovieState.MAIN_LOOP)
				{
					mainLoopMovie.onGUI();
				}else if (currentState == EMovieState.OUTRO)
				{
					outroMovie.onGUI();
				}				

			}
			
			
			
			// Children draw after the backdrop and inside the group, so their boxes are relative
			// to containingBox's corner. They draw in displayIndex order, as on the screen.
			for(int i = 0; i < displayChildren.Count; i++)
			{
				foreach(DisplayObject dispObj in displayChildren)
				{
					if (dispObj.displayIndex == i)
					{
						dispObj.onGUI();
					}
				}
			}
			
			if (scrollBar != null) // It is optional if this component group has a scroll bar. Used for scolling through text
			{
				// The scrollbar's value is written back each frame, so a drag by the user is kept.
				scrollBar.scrollBarValue = GUI.VerticalScrollbar(scrollBar.containingBox, scrollBar.scrollBarValue, scrollBar.size, scrollBar.topValue, scrollBar.bottomValue);
			}
			
			if (currentAlpha != 1.0f ) setGUIAlpha(c.a); // Restore the GUI alpha after drawing this item
			GUI.EndGroup();

			
		}
		
		/// <summary>
		/// base.update runs every frame. Only the movie for the current phase is advanced, and none
		/// is advanced while the group is hidden or at rest.
		/// </summary>
		public override void update()
		{
			base.update();
			
			if ( (!isVisible) || (currentState == EMovieState.NOT_PLAYING)) return;
			
			if (currentState == EMovieState.INTRO)
			{
				introMovie.update();
			}else if (currentState == EMovieState.MAIN_LOOP)
			{
				mainLoopMovie.update();
			}else if (currentState == EMovieState.OUTRO)
			{
				outroMovie.update();
			}
		}
		
		
	}
}
