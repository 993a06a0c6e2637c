/*
 * Manages a set of interface screens, held as child tree items, through one entry point. init
 * looks up an optional default GUI skin and a button-cursor texture in the tree. receiveEvent
 * turns named events into show, hide, hide-all or resize actions, and passes any other event on to
 * the visible screens. update and onGUI tick and draw every screen, and update also keeps a
 * real-time frame delta that other code reads through realDeltaTime. Every loop casts each child
 * to ScreenSuperclass and skips children that are not screens.
 */
using UnityEngine;

namespace TorroNor
{
	public class ScreenFacade : TreeItem
	{
		/// <summary>
		/// Reading this creates the "defaultSkinPath" child the first time if it is missing, so the
		/// getter always has an item to read; init treats an empty string as no skin.
		/// </summary>
		public string defaultSkinPath
		{
			get
			{
				if(defaultSkinPathItem == null)
				{
					defaultSkinPathItem = getItem("defaultSkinPath", TreeItem.CreationMode.CreateIfNotExist);
				}
				return defaultSkinPathItem.Value.String;
			}
		}
		
		private TreeItem defaultSkinPathItem;
		private GUISkin defaultSkin;	
		
		private TreeItem buttonCursorItem;
		
		private float lastTime;
		/// <summary>
		/// Static, so realDeltaTime gives the delta from the most recent update of any ScreenFacade
		/// instance.
		/// </summary>
		private static float lastDeltaTime;
		
		public static float realDeltaTime { 	get {return lastDeltaTime;}}
		
		
		public ScreenFacade():base(){}
		
		public override void init ()
		{		
			// Children are initialised before the skin lookup, and the skin path is resolved from
			// the FacadeManager root rather than from this node.
			initChildren();
			if(defaultSkinPath.Length > 0)
			{
				TreeItem skinTreeItem = FacadeManager.Instance.getItem(defaultSkinPath);
				if(skinTreeItem != null)
				{
					defaultSkin = skinTreeItem.Value.GUISkin;

				}
				else
				{
					Debug.LogWarning("SCREEN FACADE: default skin specified was not found!");
				}
			}

			// May stay null; onGUI checks for that before drawing a cursor.
			buttonCursorItem = getItem("buttonCursorImage");			
		}	
		
		public void initLocalisation()
		{
			initLocalisation("localisation.");
		}
		
		public void initLocalisation(string localisationPathPrefix)
		{
			foreach(TreeItem ti in items)
			{
				ScreenSuperclass ss = ti as ScreenSuperclass;
				if(ss != null)
				{
					ss.initLocalisation(localisationPathPrefix);
				}
			}	
		}
		
		public ScreenSuperclass this[string screenName]
		{
			get { return getItem(screenName) as ScreenSuperclass; }
		}
		
		public override void receiveEvent (TreeItem eventTreeItem)
		{
			// The "event" child names the action, and the "screen" and optional "transition"
			// children carry its arguments.
			string eventName = eventTreeItem.getItem("event").Value.String;
			Debug.Log("Event received: "+eventName);
			switch(eventName)
			{
				case "showScreen":
					showScreen(eventTreeItem);
				break;
				
				case "hideScreen":
					hideScreen(eventTreeItem);
				break;
				
				case "hideAll":
					hideAll();
				break;
					
				case "resize":
					// Only screens that are currently visible recompute their rectangles on
					// resize.
					foreach(TreeItem ti in items)
					{
						ScreenSuperclass ss = ti as ScreenSuperclass;
						if(ss != null)
						{
							if(ss.isVisible)
							{
								ss.setRectSizes();
							}
						}
					}
				break;
				
				default:
					// An unrecognised event reaches only the visible screens, in child order.
					foreach(TreeItem ti in items)
					{
						ScreenSuperclass ss = ti as ScreenSuperclass;
						if(ss != null)
						{
							if(ss.isVisible)
							{
								ss.receiveEvent(eventTreeItem);
							}
						}
					}
				break;
			}
		}
		
		public void showScreen(TreeItem eventTreeItem)
		{
			// A missing "transition" child becomes an empty string, which leads to the plain
			// showScreen(string) overload.
			showScreen(
				eventTreeItem.getItem("screen").Value.String,
			
				eventTreeItem.getItem("transition") == null ? "" : eventTreeItem.getItem("transition").Value.String
			);
		}
		
		public void showScreen(string screenName, string transitionName)
		{
			if(transitionName.Length == 0)
			{
				showScreen(screenName);
			}
			else
			{
				// No screen transition is run: the screen is shown at once and the request reported
				Debug.LogWarning("Screen transition [" + transitionName + "] is not supported; showing [" + screenName + "] without it");
				showScreen(screenName);
			}
		}
		
		public virtual ButtonSuperclass getButtonOver()
		{			
			// Screens are asked in child order and the first button found is returned, so an
			// earlier screen shadows a later one under the same pointer.
			foreach(TreeItem ti in items)
			{
				ButtonSuperclass foundButton = null;
				ScreenSuperclass ss = ti as ScreenSuperclass;
				if(ss != null)
				{
					foundButton = ss.getButtonOver();
				}
				
				if(foundButton != null)
				{
					return foundButton;	
				}
			}
			
			return null;
		}
		
		public void showScreen(string screenName)
		{
			ScreenSuperclass screen = getItem(screenName) as ScreenSuperclass;
			// An unknown name is logged as an error here, while hideScreen ignores it without a
			// message.
			if(screen == null )
			{
				Debug.LogError("Screen NOT FOUND - "+screenName);
				return;
			}
			screen.showScreen();
		}
		
		public void hideScreen(TreeItem eventTreeItem)
		{
			hideScreen(eventTreeItem.getItem("screen").Value.String);
		}
		
		public void hideScreen(string screenName)
		{
			ScreenSuperclass screen = getItem(screenName) as ScreenSuperclass;
			if(screen != null)
			{
				screen.hideScreen();
			}
		}
		
		public void hideAll()
		{
			foreach(TreeItem ti in items)
			{
				ScreenSuperclass ss = ti as ScreenSuperclass;
				if(ss != null)
				{
					ss.hideScreen();
				}
			}
		}
		
		public bool isShowing(string screenName)
		{
			ScreenSuperclass screen = getItem(screenName) as ScreenSuperclass;
			// A name that is unknown, or that is not a screen, counts as not showing.
			return screen != null ? screen.isVisible : false;
		}
		
		public void specialAction(string screenName, string specialAction)
		{
			ScreenSuperclass screen = getItem(screenName) as ScreenSuperclass;
			if(screen != null)
			{
				screen.specialAction(specialAction);
			}
		}
		
		public void removeScreen(string screenName)
		{
			removeItem(screenName);
		}
	
		public virtual void update()
		{
			// The delta uses Time.realtimeSinceStartup and is passed to screens in whole
			// milliseconds: readings of 10.000 s and then 10.016 s give 0.016 s, which becomes 16.
			// On the first call lastTime is 0, so that delta is the whole time since startup.
			float previousTime = lastTime;
			lastTime = Time.realtimeSinceStartup;
			lastDeltaTime = lastTime - previousTime;
			int deltaTime = Mathf.RoundToInt(lastDeltaTime * 1000);
			
			// The inherited doBubbleSort flag is cleared while the screens are iterated and then
			// set back to its earlier value.
			bool currentlyDoingBubbleSort = doBubbleSort;
			doBubbleSort = false;
			foreach(TreeItem ti in items)
			{
				ScreenSuperclass ss = ti as ScreenSuperclass;
				if(ss != null)
				{
					ss.update(deltaTime);
				}
			}
			doBubbleSort = currentlyDoingBubbleSort;
		}
		
		public virtual void onGUI()
		{
			if(defaultSkin != null)
			{
				// Set before any screen draws, so screens that do not set their own skin use this
				// one.
				GUI.skin = defaultSkin;		
			}
			
			
			bool currentlyDoingBubbleSort = doBubbleSort;
			doBubbleSort = false;
			foreach(TreeItem ti in items)
			{
				ScreenSuperclass ss = ti as ScreenSuperclass;
				if(ss != null)
				{
					ss.onGUI();
				}
			}
			doBubbleSort = currentlyDoingBubbleSort;
			
			
			// The cursor is drawn after all screens so it appears on top. When the pointer is over
			// no button, the system cursor is shown and nothing is drawn; over a button, the
			// system cursor is hidden and this texture is drawn in its place.
			if(buttonCursorItem != null)
			{
				if(buttonCursorItem.Value.Texture2D != null)
				{
					ButtonSuperclass buttonOver = getButtonOver();
					
					if(buttonOver == null)
					{
						Screen.showCursor = true;
						return;
					}
					else
					{
						Screen.showCursor = false;
					}			

					TreeItem pixelOffsetTreeItem = buttonCursorItem.getItem("pixelOffset");
					if(pixelOffsetTreeItem != null)
					{
						// GUI coordinates start at the top-left and Input.mousePosition at the
						// bottom-left, hence Screen.height minus y. On a 600-pixel-high screen
						// with mouse y at 100, the texture's top-left corner is drawn at GUI y 500
						// plus the offset.
						Vector2 pixelOffset = pixelOffsetTreeItem.Value.Vector2;
						GUI.DrawTexture(
							new Rect( 
								Input.mousePosition.x+pixelOffset.x,
								Screen.height-Input.mousePosition.y+pixelOffset.y,
								buttonCursorItem.Value.Texture2D.width,
								buttonCursorItem.Value.Texture2D.height ),
							buttonCursorItem.Value.Texture2D );
						return;						
					}
					
					// Without a "pixelOffset" child, the texture's top-left corner sits exactly on
					// the pointer.
					GUI.DrawTexture(
						new Rect( 
							Input.mousePosition.x,
							Screen.height-Input.mousePosition.y,
							buttonCursorItem.Value.Texture2D.width,
							buttonCursorItem.Value.Texture2D.height ),
						buttonCursorItem.Value.Texture2D );				
				}
			}
			
		}	
	}
}
