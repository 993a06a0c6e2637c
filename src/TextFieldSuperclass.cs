/*
 * Draws a single label in its containingBox, using its named style from the skin at skinPath or
 * from Unity's current skin, and applies its own alpha only while it draws.
 */
using UnityEngine;

namespace TorroNor
{
	public class TextFieldSuperclass : DisplayObject // Use Alpha to fade, Color for tinting
	{
		
		public override string labelText {
			get { return base.labelText; }
			set { base.labelText = value; }
		}
		
		public override void update()
		{
			base.update();
			
			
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
						gSkin = skin.Value.GUISkin;
					}
				}
				
				if (gSkin == null && skinPath.Length == 0)
				{
					gSkin = GUI.skin; // Default, use the current Unity skin
				}
			}
			
			
			Color c = GUI.color;
			
			// The alpha is swapped only when it differs from the GUI colour's alpha, and it is
			// restored after the label, so later controls keep their alpha.
			if (currentAlpha != c.a) setGUIAlpha(currentAlpha); // Change the GUI alpha before drawing this item
			
			if (gSkin != null) GUI.skin = gSkin; // else the skin at skinPath is not ready yet: draw in the current skin
			
			
			
			GUI.SetNextControlName(name);
			
			GUI.Label(containingBox, this._labelText, guiStyleName);
			
			if (currentAlpha != c.a ) setGUIAlpha(c.a); // Restore the GUI alpha after drawing this item
		}
	}
	

}
