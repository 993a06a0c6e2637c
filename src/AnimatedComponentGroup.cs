/*
 * Animates a GUI box by showing one frame at a time from a sprite strip: the strip is drawn inside
 * a group clipped to containingBox and shifted so the current frame fills it. Up to three
 * animations (intro, main loop and outro) are read from child tree items in init or supplied
 * through addAnimation. Showing the group plays the intro with children hidden, then shows the
 * children and repeats the main loop; hiding plays the outro before turning invisible. update
 * drives animate, which advances frames by real time and calls the completion methods that chain
 * one state into the next.
 */
using UnityEngine;

using TorroNor;

namespace TorroNor{
	public class AnimatedComponentGroup : DisplayObject{
		public enum EAnimationState{ NOT_ANIMATING, INTRO, MAIN_LOOP, OUTRO }; 
		/// <summary>
		/// NOT_ANIMATING is the resting state; setVisiblity starts an intro or main loop only from
		/// it, so showing an already animating group does not restart it.
		/// </summary>
		public EAnimationState currentState = EAnimationState.NOT_ANIMATING;
		
		public int fPS;
		/// <summary>
		/// Duration of one frame in seconds, set through changeFPS.
		/// </summary>
		protected float animSpeed;
		
		protected float animTimer = 0;
		
		protected int animNumFrames;
		/// <summary>
		/// Frames per row of the strip, derived in resetAnimVariables; setFrame divides by it, so
		/// zero stops frame placement.
		/// </summary>
		protected int animNumFramesWidth;
		protected int animCurrentFrame = 0;
		
		
		protected float currentStripWidth;
		protected float currentStripHeight;
		
		
		
		
		protected bool isAnimPaused;
		
		protected bool hasIntro = false;
		protected bool hasMainLoop = false;
		protected bool hasOutro = false;
		
		
		//used to add a delay before executing the next animation.
		protected int delayFrames = 0;
		
		protected Rect introStripRect;
		protected Rect mainLoopStripRect;
		protected Rect outroStripRect;
		
		
		/// <summary>
		/// Position and size of the strip relative to containingBox; setFrame moves its origin
		/// negative so the wanted frame lands at the box's top left.
		/// </summary>
		protected Rect currentStripRect;
		
		
		protected string introStyleName;
		protected string mainLoopStyleName;
		protected string outroStyleName;
		
		protected int introNumFrames;
		protected int mainLoopNumFrames;
		protected int outroNumFrames;
		
		private ReturnFunction onIntroComplete = null;
		private ReturnFunction onMainLoopComplete = null;
		private ReturnFunction onOutroComplete = null;
		
		protected string staticGuiStyleName;
		
		public bool doPingPongMainLoop = false;
		/// <summary>
		/// Flips after every main loop pass when ping-pong is on, and setFrame then reads frames
		/// from the end.
		/// </summary>
		protected bool isReverseMainLoop;
		 
		public override void init ()
		{
			base.init ();
			// The style read from the tree is the one the group falls back to when not animating.
			staticGuiStyleName = guiStyleName;
			// The frame rate comes from an fPS item when the tree has one; without any, the
			// floor in changeFPS keeps the animation from advancing.
			TreeItem fpsItem = getItem("fPS");
			if (fpsItem != null) fPS = fpsItem.Value.Int;
			changeFPS(fPS);
			
			
			// Only child items with ids "Intro", "MainLoop" and "Outro" are read; one lacking
			// stripRect, stripGuiStyleName or numFrames is skipped, as are other ids and
			// attributes.
			foreach (TreeItem animState in items){
				if (!animState.isAttribute){
					TreeItem stripRectItem = animState.getItem("stripRect");
					TreeItem stripGuiStyleNameItem = animState.getItem("stripGuiStyleName");
					TreeItem numFramesItem = animState.getItem("numFrames");
					if (stripRectItem != null && stripGuiStyleNameItem != null && numFramesItem != null){
						switch (animState.getId()){
							case "Intro":
							addAnimation(EAnimationState.INTRO, stripRectItem.Value.Rect, stripGuiStyleNameItem.Value.String, numFramesItem.Value.Int);
							break;
							case "MainLoop":
							addAnimation(EAnimationState.MAIN_LOOP, stripRectItem.Value.Rect, stripGuiStyleNameItem.Value.String, numFramesItem.Value.Int);
							break;
							case "Outro":
							addAnimation(EAnimationState.OUTRO, stripRectItem.Value.Rect, stripGuiStyleNameItem.Value.String, numFramesItem.Value.Int);
							break;
							default:
							break;
						}
					}
				}
			}
		}
		
		public override void init(string name, Rect containingBox, string labelText, string skinLocation, string guiStyleName){
			base.init(name, containingBox, labelText, skinLocation, guiStyleName);
			staticGuiStyleName = guiStyleName;
		}
		
		/*
		 * Sets the FPS of the animation.
		 * Frame per seconds. Determines how fast the animation will scroll by.
		 */
		public virtual void changeFPS(int newFPS){
			// 12 fps gives a frame duration of about 0.083 seconds; the floor keeps 0 fps from
			// dividing by zero and yields 100000000 seconds instead, which never elapses in
			// practice.
			animSpeed = 1f/Mathf.Max(newFPS, .00000001f);
		}
		
		/*
		 * stripRect - 			Where in the containing item the strip will be extracted from.
		 * stripGUIStyleName - 	The name of the GUIStyle that contains the image of the animation strip.
		 * numFrames - 			How many of the frames in the animation strip are needed.
		 * stateToAdd - 		The animation being added: intro, main loop or outro.
		 *
		 */
		
		public virtual void addAnimation(EAnimationState stateToAdd, Rect stripRect, string stripGUIStyleName, int numFrames){
			addAnimation(stateToAdd, stripRect, stripGUIStyleName, numFrames, null);
		}
		
		
		/// <summary>
		/// Adding a state twice replaces its strip, style, frame count and callback; the callback
		/// runs when that animation finishes.
		/// </summary>
		public virtual void addAnimation(EAnimationState stateToAdd, Rect stripRect, string stripGUIStyleName, int numFrames, ReturnFunction onAnimComplete){
			
			
			switch (stateToAdd){
				case EAnimationState.INTRO:
				introStripRect = stripRect;
				introStyleName = stripGUIStyleName;
				introNumFrames = numFrames;
				hasIntro = true;
				onIntroComplete = onAnimComplete;
				break;
				case EAnimationState.MAIN_LOOP:
				mainLoopStripRect = stripRect;
				mainLoopStyleName = stripGUIStyleName;
				mainLoopNumFrames = numFrames;
				hasMainLoop = true;
				onMainLoopComplete = onAnimComplete;
				break;
				case EAnimationState.OUTRO:
				outroStripRect = stripRect;
				outroStyleName = stripGUIStyleName;
				outroNumFrames = numFrames;
				hasOutro = true;
				onOutroComplete = onAnimComplete;
				break;
			}
		}
		
		
		/* Goes to the animation, and pauses it at a desired frame.
		 * 
		 * 
		 * 
		 */
		
		public virtual void goToAndStop(EAnimationState animToGoTo, int frame){
			goToAndPlay(animToGoTo, frame);
			// The pause is set after goToAndPlay has chosen the frame, and update skips animate
			// while it holds.
			isAnimPaused = true;
		}
		
		public virtual void goToAndPlay(EAnimationState animToGoTo, int frame){
			// Playing lifts a pause that goToAndStop set.
			isAnimPaused = false;
			switch (animToGoTo){
				case EAnimationState.INTRO:
					currentStripRect = introStripRect;
					guiStyleName = introStyleName;
					animNumFrames = introNumFrames;
					currentState = EAnimationState.INTRO;
					break;
				case EAnimationState.MAIN_LOOP:
					currentStripRect = mainLoopStripRect;
					guiStyleName = mainLoopStyleName;
					animNumFrames = mainLoopNumFrames;
					currentState = EAnimationState.MAIN_LOOP;
					break;
				case EAnimationState.OUTRO:
					currentStripRect = outroStripRect;
					guiStyleName = outroStyleName;
					animNumFrames = outroNumFrames;
					currentState = EAnimationState.OUTRO;
					break;
			}
			
			
			//that contains them. this is to prevent a division by 0 from happening, which unity doesn't handle gracefully = ).
			resetAnimVariables();
			if (animNumFramesWidth == 0){
				if (Debug.isDebugBuild){
					Debug.LogWarning("Divide by zero prevented. Game has not reached critical mass.");
				}
				return;
			}
			// The frame is clamped into 1..animNumFrames: asking for 0 shows frame 1, asking for
			// 20 of an 8-frame strip shows frame 8.
			setFrame(Mathf.Max(Mathf.Min(frame, animNumFrames),1));
			
		}
		
		
		/* This triggers the button to start its INTRO animation.
		 * Usually called at the start of an animation or directly after a SHOW (then agian at the very start of making it visible) or HIDE event.
		 * This will hide children of this object this triggers, and call MAINLOOP when finished.
		 */
		public virtual void startIntro(){
			if (!hasIntro)
				return;
			
			
			
			currentStripRect = introStripRect;
			guiStyleName = introStyleName;
			resetAnimVariables();
			// animate skips its first two calls after this, so timing starts two updates later.
			delayFrames = 2;
			animNumFrames = introNumFrames;
			currentState = EAnimationState.INTRO;
			
			//hide children
			foreach (DisplayObject child in displayChildren){
				// Children stay hidden through the intro and are shown again in introComplete.
				child.setVisiblity(false);
			}
		}
		
		/* This triggers the button to start its MAIN LOOP animation.
		 * Usually called at the end of an intro, but may also be called via the pickUp() and drop() functions 
		 * after its respective animations if a specialized version has one.
		 */
		public virtual void introComplete(){
			//show children
			foreach (DisplayObject child in displayChildren){
				child.setVisiblity(true);
			}
			// Children are already visible when the callback runs; the main loop starts only after
			// it returns.
			if (onIntroComplete != null)
				onIntroComplete();
			
			startMainLoop();
		}
		
		/* This triggers the button to start its MAIN_LOOP animation.
		 * Usually called at the end of an intro, but may also be called via the pickUp() and drop() functions 
		 * after its respective animations if a specialized version has one.
		 */
		public virtual void startMainLoop(){
			
			if (!hasMainLoop){
				guiStyleName = staticGuiStyleName;
				// Without a main loop the group falls back to its static style and stops
				// animating.
				animNumFrames = -1;
				currentState = EAnimationState.NOT_ANIMATING;
				return;
			}
			
			currentStripRect = mainLoopStripRect;
			guiStyleName = mainLoopStyleName;
			resetAnimVariables();
			animNumFrames = mainLoopNumFrames;
			currentState = EAnimationState.MAIN_LOOP;
		}
		
		public virtual void mainLoopComplete(){
			if (onMainLoopComplete != null)
				onMainLoopComplete();
			if (doPingPongMainLoop){
				// The toggle happens before restarting, so with ping-pong on each pass runs
				// opposite to the last.
				isReverseMainLoop = !isReverseMainLoop;
			}
			startMainLoop();
		}
		
		/* This triggers the button to start its OUTRO animation.
		 * This will hide children of this object this triggers, and call something when finished.
		 */
		public virtual void startOutro(){
			if (!hasOutro)
				return;
			
			
			currentStripRect = outroStripRect;
			guiStyleName = outroStyleName;
			resetAnimVariables();
			delayFrames = 2;
			animNumFrames = outroNumFrames;
			currentState = EAnimationState.OUTRO;
			
			//hide children
			foreach (DisplayObject child in displayChildren){
				child.setVisiblity(false);
			}
		}
		
		
		private void resetAnimVariables(){
			animTimer = 0;
			animCurrentFrame = 0;
			currentStripWidth = currentStripRect.width;
			currentStripHeight = currentStripRect.height;
			// A 400-wide strip in a 100-wide box gives 4 frames per row; a strip narrower than the
			// box gives 0, which the guards in goToAndPlay and animate check.
			animNumFramesWidth = Mathf.FloorToInt(currentStripRect.width /containingBox.width);
		}
		
		
		
		/* Called when the outro animation is complete.
		 * Usually called at the end of an outro.
		 */
		public virtual void outroComplete(){
			// Visibility is turned off only here, at the end of the outro, so the group stays
			// drawn while the outro plays.
			isVisible = false;
			if (onOutroComplete != null)
				onOutroComplete();
		}
		
		public override void setVisiblity(bool isShowing){
			
			//TRY TO GET LOCALISATION FROM PARENT!
			if (localisationGroup == null && parentScreen.localisationScreen != null){
				localisationGroup = parentScreen.localisationScreen.getItem(name);
			}
			
			
			
			// Hiding a visible group that has an outro plays the outro instead of hiding at once;
			// isVisible stays true until outroComplete.
			if (isVisible && !isShowing && hasOutro){
				startOutro();
				return;
			}
			
			isVisible = isShowing;
			if (!isShowing){
				return;
			}
			
			// Showing again while an animation runs leaves it untouched.
			if (currentState != EAnimationState.NOT_ANIMATING)
				return;
			
			
			
			if (hasIntro){
				startIntro();
			}else{
				// Without an intro the children are shown immediately, since no introComplete will
				// do it.
				foreach (DisplayObject child in displayChildren){
					child.setVisiblity(isShowing);
				}
				if (hasMainLoop){
					startMainLoop();
				}else{
					guiStyleName = staticGuiStyleName;
					currentState = EAnimationState.NOT_ANIMATING;
				}
			}
		}
		
		public override void onGUI () 
		{
			
				
			if (!isVisible)
				return;
			
			if (gSkin == null){
				if (skinPath.Length > 0){
					TreeItem skinItem = FacadeManager.Instance.getItem(skinPath);
					if (skinItem != null)
						gSkin = skinItem.Value.GUISkin;
				}else
					gSkin = GUI.skin;
				
				if (gSkin == null){
					return;
				}
			}
			
			float previousAlpha = GUI.color.a;
			if (currentAlpha != previousAlpha){
				setGUIAlpha(currentAlpha);
			}
			
			GUI.skin = gSkin;
			
			
			if (hasAddedEmphasis){
				Rect oldContainingBox = containingBox;
				// Draws the style behind the box at 120% size, centred on it: a box at x 50 that
				// is 100 wide gives x 40 and width 120.
				Rect enlargedButton = new Rect(oldContainingBox.x - containingBox.width * .1f, containingBox.y - containingBox.height * .1f, containingBox.width * 1.2f, containingBox.height * 1.2f);
				
				GUI.Label(enlargedButton, "", guiStyleName);
			}
			
			if (currentState != EAnimationState.NOT_ANIMATING){
				// The outer group clips drawing to containingBox and makes coordinates relative to
				// it; the inner group draws the whole strip at currentStripRect, whose negative
				// offset leaves only the current frame visible.
				GUI.BeginGroup(containingBox);
				
				GUI.BeginGroup(currentStripRect, " ", guiStyleName);
				GUI.EndGroup();
			}else{
				// When not animating, the box itself is the group and is drawn with the current
				// guiStyleName.
				GUI.BeginGroup(containingBox, " ", guiStyleName);
			}
			
			
			for (int childrenIndex = 0; childrenIndex < displayChildren.Count; childrenIndex++){
				
				foreach (DisplayObject child in displayChildren){
					if (child.displayIndex == childrenIndex)
						child.onGUI();
				}
			}
			
			
			if (scrollBar != null){
				scrollBar.scrollBarValue = GUI.VerticalScrollbar(scrollBar.containingBox, scrollBar.scrollBarValue, 
				                             scrollBar.size, scrollBar.topValue, scrollBar.bottomValue);
			}

			
			// Closes whichever outer group was opened above, so in both cases children and the
			// scroll bar are positioned relative to containingBox.
			GUI.EndGroup();
			
			if (currentAlpha != 1){
				setGUIAlpha(previousAlpha);
			}
		}
		
		public override void update ()
		{
			if (!isVisible)
				return;
			
			// Base update runs only while visible, and animation only while a state is active and
			// not paused.
			base.update ();
			//deal with animation
			if (currentState == EAnimationState.NOT_ANIMATING || isAnimPaused)
				return;
			
			
			animate();
		}
		
		public virtual void animate(){
			if (delayFrames > 0){
				delayFrames--;
				return;
			}
			
			animTimer += ScreenFacade.realDeltaTime;
			
			// Nothing advances until a full frame duration has accumulated.
			if (animTimer < animSpeed)
				return;
	        	
			//Check to see if we need to skip frames. This is to account for the player's CPU being busy
			//and cannot update this fast enough.
			if (animTimer - animSpeed >= animSpeed){
				// Catches up when more than one frame duration has passed: with animSpeed 0.1 and
				// animTimer 0.35 the loop adds two frames and leaves 0.15, and the increment
				// below adds the third.
				do{
					animCurrentFrame++;
					animTimer-=animSpeed;
				}while (animTimer - animSpeed >= animSpeed);
			}
			
			// The state is cleared before the completion method runs, so the chained start methods
			// and setVisiblity see NOT_ANIMATING; nothing returns early here, so the frame step
			// below then applies to whatever state the completion started.
			if (animCurrentFrame >= animNumFrames){
				switch (currentState){
					case EAnimationState.INTRO:
						currentState = EAnimationState.NOT_ANIMATING;
						introComplete();
						break;
					case EAnimationState.MAIN_LOOP:
						currentState = EAnimationState.NOT_ANIMATING;
						mainLoopComplete();
						break;
					case EAnimationState.OUTRO:
						currentState = EAnimationState.NOT_ANIMATING;
						outroComplete();
						break;
					default: 
					break;
				}
			}
			
			//that contains them. this is to prevent a division by 0 from happening, which unity doesn't handle gracefully = ).
			if (animNumFramesWidth == 0){
				if (Debug.isDebugBuild){
					Debug.LogWarning("Divide by zero prevented. Game has not reached critical mass.");
				}
				return;
			}
			
			
			
			
			
			
			
			
			
			
			animCurrentFrame++;
			setFrame(animCurrentFrame);

	        // Any remainder left by the catch-up loop is dropped here.
	        animTimer = 0;
		}
		
		
		
		
		protected virtual void setFrame(int frame){
			
			animCurrentFrame = frame;
			
			if (currentState == EAnimationState.MAIN_LOOP && isReverseMainLoop){
				// Reverses the frame order in the main loop: with 8 frames, frame 1 becomes 8 and
				// frame 3 becomes 6.
				frame = mainLoopNumFrames - (frame - 1);
				
			}
			
			// Frames run left to right, then row by row: with 4 frames per row and a 100 by 50
			// box, frame 6 gives (6 - 1) % 4 = 1 and (6 - 1) / 4 = 1, so the offsets are 100 and
			// 50.
			float xOffset = ((frame - 1)% animNumFramesWidth) * containingBox.width;
			float yOffset = Mathf.FloorToInt((frame - 1)/ animNumFramesWidth) * containingBox.height;
			
			// The strip keeps its full size; only its origin moves, by the negative offsets.
			currentStripRect = new Rect (-xOffset, -yOffset, currentStripWidth, currentStripHeight);
		}
	}
}
