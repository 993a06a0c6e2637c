/*
 * Draws a container panel, either as a titled, styled group box or as a stretched image. An
 * optional enlarged emphasis label goes behind it. Children are drawn by displayIndex, plus an
 * optional scrollbar, all inside a GUI group with this object's alpha swapped in for the draw.
 */
using UnityEngine;

namespace TorroNor
{
	public class ComponentGroup : DisplayObject
	{
		private bool hasImage = false;
		private Texture2D image = null;

		public void setImage( Texture2D image )
		{
			this.image = image;
			this.hasImage = true;
		}


		#region onGUI
		public override void onGUI()
		{
			if( !isVisible )return;

			// The skin is resolved lazily; if the path finds no item, nothing draws and the lookup
			// repeats next frame.
			if( gSkin == null )
			{
				if( skinPath.Length > 0 )
				{
					TreeItem styleTree = FacadeManager.Instance.getItem( skinPath );
					if( styleTree != null )
					    gSkin = FacadeManager.Instance.getItem( skinPath ).Value.GUISkin;
				}
				else
				{
					gSkin = GUI.skin;
				}
				if( gSkin == null )
	            {
	                return;
	            }
	        }
			
			float previousAlpha = GUI.color.a;
			if( currentAlpha != previousAlpha ) setGUIAlpha( currentAlpha );
			
			Rect emphasizeBox;
			int i;
			
			if( hasAddedEmphasis )
			{
				// The box is 20 percent larger and centred, so a 100 by 50 box at (10, 10) gives
				// (0, 5, 120, 60).
				emphasizeBox = new Rect( containingBox.x - containingBox.width * 0.1f, containingBox.y - containingBox.height * 0.1f, containingBox.width * 1.2f, containingBox.height * 1.2f );
				GUI.Label( emphasizeBox, "", guiStyleName );
			}
			
			//reset the skin.
			GUI.skin = gSkin;
			
			// setImage(null) still takes the image branch, giving an untitled group with nothing
			// drawn behind it.
			if( !hasImage )
				GUI.BeginGroup( containingBox, labelText, guiStyleName );
			else
			{
				GUI.BeginGroup( containingBox );
				if( image != null )
				{
					GUI.DrawTexture( new Rect( 0, 0, containingBox.width, containingBox.height ), image );
				}
			}
			//draw not-interactive children first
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
		#endregion

	}
}
