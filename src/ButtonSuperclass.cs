/*
 * Draws a clickable button with Unity's immediate-mode GUI and reports presses to a delegate or
 * its parent screen. onGUI caches a skin on first use and builds state styles from a named custom
 * style. It then draws an optional pulsing emphasis box, then the button or a locked label, then
 * the children and a scrollbar inside a group. update advances the pulse phase that onGUI reads.
 */
using System;
using UnityEngine;

namespace TorroNor
{
	public class ButtonSuperclass : DisplayObject
	{
		public delegate void ClickReturnFunction( ButtonSuperclass btn );

		public ClickReturnFunction onButtonPressReturn;

		/// <summary>
		/// An empty clip name, the default, plays no sound.
		/// </summary>
		public string ButtonPressAudioClip { set{ buttonPressAudioClip = value; } }
		public string ButtonRolloverAudioClip { set{ buttonRolloverAudioClip = value; } }


		//for emphasizing buttons
		//phase of the emphasis pulse
		#region emphasis
		float emphasisPulsePhase = 0;
		/// <summary>
		/// Phase added per update, so one full pulse takes about 50 updates (2π / 0.125).
		/// </summary>
		static float pulseSpeed = 0.125f;
		static float pulseVariance = 0.15f;
		public bool hasEmphasis { get { return hasAddedEmphasis; } }
		#endregion

		//locking the button - if set it won't have any associated action.
		#region make lockable
		public bool isLocked;
		/// <summary>
		/// A locked button is drawn as a label, so its clicks never reach buttonPressed.
		/// </summary>
		public void setLock( bool isLocked )
		{
			this.isLocked = isLocked;
		}
		#endregion

		//to stop the user clicking when we need to take action inbetween
		#region forceStates
		bool doForceOver = false;
		bool doForceNormal = false;
		/// <summary>
		/// Each setter clears the other flag, and onGUI checks the normal flag first.
		/// </summary>
		public void forceButtonIntoOverState()
		{
			doForceNormal = false;
			doForceOver = true;
		}

		public void forceButtonIntoNormalState()
		{
			doForceNormal = true;
			doForceOver = false;
		}

		public void stopForcingButton()
		{
			doForceNormal = false;
			doForceOver = false;
		}
		#endregion

		// Audio
		#region action audio
		string buttonPressAudioClip = "";
		string buttonRolloverAudioClip = "";
		/// <summary>
		/// Notifies one listener: the delegate if set, else the parent screen, else nobody.
		/// </summary>
		protected virtual void buttonPressed()
		{
			if( buttonPressAudioClip.Length > 0 ) Facades<AudioFacade>.Instance.PlaySFX( buttonPressAudioClip );
			if( onButtonPressReturn != null )
			{
				onButtonPressReturn( this );
			}
			else if( parentScreen != null )
			{
				parentScreen.onButtonPress( this );
			}
		}
		protected virtual void rollover()
		{
			if( buttonRolloverAudioClip.Length > 0 ) Facades<AudioFacade>.Instance.PlaySFX( buttonRolloverAudioClip );
		}
		#endregion

		#region button Skin
		GUISkin buttonSkin;
		//default style for a button is the default style given - the locked custom style
		// is defaultStyleName + "_locked"
		GUIStyle lockedStyle;
		GUIStyle forceOverStyle;
		GUIStyle forceNormalStyle;
		GUIStyle defaultStyle;

		/// <summary>
		/// The first successful call caches the skin and builds the styles. A null skin logs a
		/// warning and returns false, so onGUI draws nothing and retries next frame.
		/// </summary>
		bool getButtonSkin()
		{
			if( buttonSkin != null ) return true;

			if( this.skinPath.Length > 0 )
			{
				buttonSkin = FacadeManager.Instance.getItem( skinPath ).Value.GUISkin;
			}
			else
			{
				buttonSkin = GUI.skin;
			}

			if( buttonSkin == null )
			{
				Debug.LogWarning( "Button skin not found" );
				return false;
			}
			setButtonSkin( guiStyleName );
			return true;
		}
		/// <summary>
		/// Matches custom style names case-insensitively, so "Play" matches both "play" and
		/// "PLAY_locked". Before a skin is cached, this only stores the name. With no match,
		/// defaultStyle keeps its old value; that value starts null, so onGUI then uses the skin's
		/// button style.
		/// </summary>
		public void setButtonSkin( string guiStyleName )
		{
			this.guiStyleName = guiStyleName;
			if( buttonSkin == null ) return;

			forceOverStyle = new GUIStyle( buttonSkin.button );

			forceNormalStyle = new GUIStyle( buttonSkin.button );

			lockedStyle = new GUIStyle( buttonSkin.button );
			bool hasLock = false;
			bool hasNormal = false;
			foreach( GUIStyle guiStyle in buttonSkin.customStyles )
			{
				if( guiStyle.name.ToLower() == guiStyleName.ToLower() )
				{
					defaultStyle = guiStyle;

					// Without a "_locked" style, the locked look reuses the pressed background.
					if( !hasLock ) lockedStyle.normal.background = guiStyle.active.background;

					forceOverStyle.normal.background = guiStyle.hover.background;
					forceOverStyle.hover.background = guiStyle.hover.background;
					forceOverStyle.font = guiStyle.font;
					forceOverStyle.fontStyle = guiStyle.fontStyle;


					forceNormalStyle.hover.background = guiStyle.normal.background;
					forceNormalStyle.normal.background = guiStyle.normal.background;
					forceNormalStyle.font = guiStyle.font;
					forceNormalStyle.fontStyle = guiStyle.fontStyle;
					hasNormal = true;
				}
				else if( guiStyle.name.ToLower() == guiStyleName.ToLower() + "_locked" )
				{
					lockedStyle.normal.background = guiStyle.normal.background;
					hasLock = true;
				}

				if( hasLock )
				{
					if( hasNormal )
					{
						break;
					}
				}
			}
	    }
		#endregion
	    
	    public override void onGUI()
		{
			if( !isVisible )return;
			if( !getButtonSkin() )
			{
				return;
			}

			float previousAlpha = GUI.color.a;
			if( currentAlpha != previousAlpha ) setGUIAlpha( currentAlpha );

			// Set before the emphasis label so that "emphasisStyle" is taken from the button's
			// skin.
			GUI.skin = buttonSkin;
			
			Rect buttonRect;
			//draw "out of button" stuff first

			if( hasAddedEmphasis )
			{
				// Swings between 1.0 and 1.15. At 1.15, a 100 by 40 box becomes 115 by 46 and is
				// shifted left by 115 * 0.15 / 2 = 8.625 and up by 3.45.
				float emphasisMultiplier = 1.0f + ( pulseVariance / 2.0f ) + ( pulseVariance / 2.0f * Mathf.Sin( emphasisPulsePhase ) );
				Rect originalPosition = containingBox;
				Vector2 stretchedSize = new Vector2( originalPosition.width * emphasisMultiplier, containingBox.height * emphasisMultiplier );

				Rect emphasizeBox = new Rect( originalPosition.x - stretchedSize.x * ( emphasisMultiplier - 1.0f ) / 2, containingBox.y - stretchedSize.y * ( emphasisMultiplier - 1.0f ) / 2, stretchedSize.x, stretchedSize.y );
				GUI.Label( emphasizeBox, "", "emphasisStyle" );
			}
			// Emphasis is drawn before the group so it can extend past containingBox; everything
			// after uses coordinates relative to the box.
			GUI.BeginGroup( containingBox );

			buttonRect = new Rect( 0, 0, containingBox.width, containingBox.height );
			if( isLocked )
			{
				GUI.Label( buttonRect, labelText, lockedStyle );
			}
			else
			{
				GUI.SetNextControlName( name );
				// Style priority: forced normal, then forced over, then the named style, then the
				// skin's button style.
				if( GUI.Button( buttonRect, labelText, doForceNormal ? forceNormalStyle : ( doForceOver ? ( forceOverStyle ) : ( defaultStyle == null ? buttonSkin.button : defaultStyle ) ) ) )
				{
					buttonPressed();
				}
			}


			//then draw children in order
			int i;
			// Draws children by ascending displayIndex, so a child whose index lies outside 0 to
			// Count - 1 is never drawn.
			for( i = 0; i < displayChildren.Count; ++i )
			{
				foreach( DisplayObject child in displayChildren )
				{
					if( child.displayIndex == i )
					{
						child.onGUI();
					}
				}
			}

			if( scrollBar != null )
				scrollBar.scrollBarValue = GUI.VerticalScrollbar( scrollBar.containingBox, scrollBar.scrollBarValue, scrollBar.size, scrollBar.topValue, scrollBar.bottomValue );

			GUI.EndGroup();

			if( currentAlpha != previousAlpha ) setGUIAlpha( previousAlpha );
		}
		#region Reset and Update

		public override void update()
		{

			//emphasizing the button - advance the pulse
			if( hasAddedEmphasis )
			{
				emphasisPulsePhase += pulseSpeed;
			}

			base.update();
		}
		#endregion
	}
}
