/*
 * Base for menu screens. A screen collects display objects, either from its tree children in init
 * or through the create helpers, and keeps them in displayChildren with rising displayIndex values
 * that fix the draw order. showScreen and hideScreen set isVisible and every child's visibility,
 * and update and onGUI do nothing while the screen is hidden. Assigning one of the command button
 * properties registers a Controls callback whose handler passes that button to onButtonPress.
 * getButtonOver maps the mouse to the first unlocked, visible button under it. Subclasses override
 * the empty template methods to lay out content and respond to input.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

namespace TorroNor
{
	public abstract class ScreenSuperclass : TreeItem
	{
		
		////////  Screen management
		public bool isVisible; // Screen can be invisible but still updated
		
		/// <summary>
		/// Filled in by the first onGUI call that can resolve it, from skinPath or else the current
		/// Unity skin. While it is null, drawing is skipped.
		/// </summary>
		protected GUISkin gSkin;
		
		//// Managing the display 
		public List<DisplayObject> displayChildren;
		/// <summary>
		/// Next displayIndex to hand out. Only addDisplayObject advances it, so indexes run 0, 1,
		/// 2… in the order children were added.
		/// </summary>
		private int currentDisplayIndex;
		
			
		
		//// Localisable items (need prefix to be attached to them to allow for localisation)
		public TreeItem localisationScreen;
		
		
		//// Action buttons:  Set up automatic observers
		private ButtonSuperclass _actionBtn;
		/// <summary>
		/// Setting this registers onAction for the end of the ACTION command. onAction reads the
		/// current value, so if the property is later set to null the command does nothing.
		/// </summary>
		protected ButtonSuperclass actionBtn
		{
			get { return _actionBtn;  }
			set { _actionBtn = value;
				
				Controls.Instance.addCallbackOnUserCommandEnd(Controls.ACTION, onAction);
				}
		}
		
		private ButtonSuperclass _altActionBtn;
		/// <summary>
		/// The other command-bound buttons follow the same pattern: ALT_ACTION goes to onAltAction,
		/// UP to onForward, DOWN to onBackward, LEFT to onLeft and RIGHT to onRight.
		/// </summary>
		protected ButtonSuperclass altActionBtn
		{
			get { return _altActionBtn;  }
			set { _altActionBtn = value; 
				
				Controls.Instance.addCallbackOnUserCommandEnd(Controls.ALT_ACTION, onAltAction);
				}
		}
		
		private ButtonSuperclass _forwardBtn;
		protected ButtonSuperclass forwardBtn
		{
			get { return _forwardBtn;  }
			set { _forwardBtn = value; 
				
				Controls.Instance.addCallbackOnUserCommandEnd(Controls.UP, onForward);
				}
		}
		private ButtonSuperclass _backwardBtn;
		protected ButtonSuperclass backwardBtn
		{
			get { return _backwardBtn;  }
			set { _backwardBtn = value; 
				
				Controls.Instance.addCallbackOnUserCommandEnd(Controls.DOWN, onBackward) ;
				}
		}
		private ButtonSuperclass _leftBtn;
		protected ButtonSuperclass leftBtn
		{
			get { return _leftBtn;  }
			set { _leftBtn = value; 
				
				Controls.Instance.addCallbackOnUserCommandEnd(Controls.LEFT, onLeft) ;
				}
		}
		private ButtonSuperclass _rightBtn;
		protected ButtonSuperclass rightBtn
		{
			get { return _rightBtn;  }
			set { _rightBtn = value; 
				
				Controls.Instance.addCallbackOnUserCommandEnd(Controls.RIGHT, onRight) ;
				}
		}
		
		
		/// <summary>
		/// init replaces this with the non-empty string of a child item named screenName, or with
		/// this item's id. It also forms part of the localisation lookup key.
		/// </summary>
		public string screenName = "default";
		
		/// <summary>
		/// Path of a tree item that holds a GUISkin; empty means the current Unity skin is used.
		/// createDisplayObject passes it to every child it makes.
		/// </summary>
		public string skinPath = "";

		public ScreenSuperclass ()
		{
			displayChildren = new List<DisplayObject>();
			currentDisplayIndex = 0;

		}
		
		/***********  TreeItem functions *************/
		public override void init()
		{ 
			
			screenName = stringOrChildItem("screenName", getId());
			
			initChildren();
			
			skinPath = stringOrChildItem("skinPath", skinPath);
			
			// Every child tree item that is a DisplayObject joins the draw list; other children
			// stay as plain data.
			foreach(TreeItem ti in items) // Process all children
			{
				if (ti is DisplayObject)
				{
					addDisplayObject( ti as DisplayObject);
				}
				
			}
		}
		
		/// <summary>
		/// Returns the named child's string only when the child exists and the string is non-empty;
		/// an empty child string keeps the fallback. For example, with no skinPath child, skinPath
		/// stays as it was.
		/// </summary>
		private string stringOrChildItem(string childTreeItemName, string stringToUseIfNull)
		{
			TreeItem ti = getItem(childTreeItemName);
			
			if ((ti != null) && (ti.Value.String.Length > 0))
			{
				return ti.Value.String;
			}
			
			return stringToUseIfNull;
			
		}
		
		public virtual void initLocalisation(string prefix)
		{
			// Looks up prefix + screenName, so prefix "localisation." with screenName "menu" gives
			// "localisation.menu". Every child then refreshes its text.
			localisationScreen = FacadeManager.Instance.getItem(prefix + screenName);  // Get localisations for this screen
			
			for (int i = 0; i < displayChildren.Count; i++) // notify any child displays who are using words to refresh
			{
				displayChildren[i].initLocalisation();
			}
		}
		
		/// <summary>
		/// showScreen calls this before children become visible, so an override can size rects
		/// first.
		/// </summary>
		public virtual void setRectSizes()
		{
			
		}
		
		/********* Object constructors *********/
		
		public ComponentGroup createGroup(string name, Rect pos, string guiStyleName)
		{
			return (ComponentGroup) createDisplayObject(name, pos, guiStyleName, "TorroNor.ComponentGroup");
		}
		
		public ButtonSuperclass createButton(string name, Rect box, string guiStyleName, string text, ButtonSuperclass.ClickReturnFunction onButtonPressReturn)
		{
			ButtonSuperclass btn = (ButtonSuperclass) createDisplayObject(name, box, guiStyleName, "TorroNor.ButtonSuperclass", text);
			btn.onButtonPressReturn = onButtonPressReturn;
			return btn;
		}
		
		public AnimatedComponentGroup createAnimation(string name, Rect box, string guiStyleName, int fps)
		{
			AnimatedComponentGroup acg =  (AnimatedComponentGroup) createDisplayObject(name, box, guiStyleName, "TorroNor.AnimatedComponentGroup");
			acg.changeFPS(fps);
			return acg;
		}
		
		public TextFieldSuperclass createTextField(string name, Rect box, string guiStyleName, string text)
		{
			return (TextFieldSuperclass) createDisplayObject( name, box, guiStyleName, "TorroNor.TextFieldSuperclass", text);
		}
		
		public InputTextFieldSuperclass createInputTextField(string name, Rect box, string guiStyleName, string text)
		{
			return (InputTextFieldSuperclass) createDisplayObject( name, box, guiStyleName, "TorroNor.InputTextFieldSuperclass", text);
		}
		
		/// <summary>
		/// Fetches or creates the named child through getItem, with type naming the class to
		/// create. It adds the child to the draw list, then initialises it with this screen's
		/// skinPath. The typed helpers above cast the result, so type must name the class they
		/// expect.
		/// </summary>
		public DisplayObject createDisplayObject(string grpName, Rect pos, string guiStyleName, string type, string labelText = "")
		{
			DisplayObject newChild = (DisplayObject) getItem(grpName, TreeItem.CreationMode.Create, false, type ); // Do not lock child items to their present values
			
			addDisplayObject(newChild);
			
			newChild.init(grpName, pos, labelText, skinPath, guiStyleName);
			
			return newChild;
		}
		
		/******** Adding display items to this screen *********/
	
		public virtual void addAnimatedComponentGroup (AnimatedComponentGroup animatedComponentGroup)
		{
			addDisplayObject(animatedComponentGroup);
	
		}
		
		public virtual void addComponentGroup (ComponentGroup componentGroup)
		{
			addDisplayObject(componentGroup);
		}
		
		public virtual void addButton (ButtonSuperclass btn)
		{
			addDisplayObject(btn);
		}
		
		public virtual void addTextfield (TextFieldSuperclass tf)
		{
			addDisplayObject(tf);
		}
		
		public virtual void addInputTextfield(InputTextFieldSuperclass tf)
		{
			addDisplayObject(tf);
		}
		
		/// <summary>
		/// Adding the same object twice has no further effect: a child already in the tree or in
		/// the draw list is not added again and keeps its first displayIndex. This lets init and
		/// createDisplayObject both pass the same object.
		/// </summary>
		public virtual void addDisplayObject(DisplayObject newChild)
		{
			if (!hasItem(newChild.getId())) addItem(newChild);  // Guarantees that this child will receive update information from the facade ytree, i.e. an updated image
			
			if (!displayChildren.Contains(newChild))
			{
				displayChildren.Add(newChild); // Need to add it so it is processed
			
				// Keep track of the display index
				newChild.displayIndex = currentDisplayIndex;
				currentDisplayIndex++;
			}
		}
		
		/**  special action methods ********************************************************/ 
		
		public virtual void specialAction(string specialAction)
		{	
			// Only "moveUP" is recognised, and it does nothing; any other name is only logged.
			switch(specialAction)
			{
			case "moveUP":
				break;
			default:
					Debug.Log ("No Special action [" + specialAction + "] for screen [" + screenName + "]");
				break;
			}
			
		}
		
		
		/**  Template methods that should be overridden ****************************/
		
		public override void receiveEvent(TreeItem eventTreeItem)
		{
			// Use this if the screen wishes to respond to changes in the tree representing information for this screen
			
		}
		
		/// <summary>
		/// Default response for every command-bound button: it only logs the press.
		/// </summary>
		public virtual void onButtonPress(ButtonSuperclass btnPressed)
		{
			Debug.Log("Screen [" + screenName + "] registered button press [" + btnPressed.name + "]");
		}

		public virtual void showScreen()
		{
			// Falls back to the "localisation." prefix when initLocalisation was never called.
			if (localisationScreen == null)
			{
				localisationScreen = FacadeManager.Instance.getItem("localisation." + screenName);
			}
			
			isVisible = true;
			
			setRectSizes();
			
			for (int i = 0; i < displayChildren.Count; i++)
			{
				if (displayChildren[i] != null)
				{
					displayChildren[i].setVisiblity(true);
				}
			}
		}
		
		public virtual void hideScreen()
		{
			isVisible = false;
			
			for (int i = 0; i < displayChildren.Count; i++)
			{
				if (displayChildren[i] != null)
				{
					displayChildren[i].setVisiblity(false);
				}
			}
		}
		
		public virtual void moveIn()
		{
			
		}
		
		public virtual void moveOut()
		{
			
		}
		
		public virtual ButtonSuperclass getButtonOver ()
		{
			// topLeftOfScreen stays zero, so button boxes are compared in screen coordinates. The
			// mouse y is flipped to a top-left origin: with Screen.height 768, a mouse y of 100
			// becomes 668.
			Vector2 topLeftOfScreen = Vector2.zero;
			
			// Note Input.mousePosition puts (0,0) at the bottom left
			Vector2 mousePosition = new Vector2( Input.mousePosition.x, (Screen.height - Input.mousePosition.y) );
			
			
			// Iterate over all screen elements, and return the button the mouse is over.
			
			for (int i = 0; i < displayChildren.Count; i++)
			{	
				
				// Children are checked in list order and the first match is returned, so an
				// earlier child wins where boxes overlap. Returns null when nothing is under the
				// mouse.
				DisplayObject dispObj = displayChildren[i];
				
				if (!dispObj.isVisible) continue;
				
				
				// Have a special system for processing buttons
				ButtonSuperclass btn = dispObj as ButtonSuperclass;
				// Locked buttons and all non-button objects go to the else branch, where the
				// object's own getButtonOver decides. This is how buttons nested inside groups are
				// found.
				if ( (btn != null) && (!btn.isLocked) )
				{
					Rect btnScreenPos = new Rect(topLeftOfScreen.x + btn.containingBox.x, topLeftOfScreen.y + btn.containingBox.y, btn.containingBox.width, btn.containingBox.height);
					
					if ( btnScreenPos.Contains(mousePosition) )
					{
						return btn;
					}
				}
				else  // If not a btn, always pass it to the display object for processing
				{
					ButtonSuperclass compGrpButtonPressed = dispObj.getButtonOver(topLeftOfScreen,  mousePosition);
					
					if (compGrpButtonPressed != null)
					{
						return compGrpButtonPressed;
					}
				}
			}
			
			return null;
		}
		
		
		public virtual void update(int elapsedTime)
		{	
			// While the screen is visible, every child is updated each frame, whether or not that
			// child is itself visible.
			if (!isVisible) return;
			
			for (int i = 0; i < displayChildren.Count; i++)
			{
				displayChildren[i].update();
			}
		}
		
		/// <summary>
		/// These handlers run from the Controls callbacks registered by the property setters. Each
		/// one acts only while the screen is visible, and checks for null because the property may
		/// have been set to null after registration.
		/// </summary>
		public virtual void onAction()
		{
			if (isVisible && actionBtn != null) onButtonPress(actionBtn );
		}
		
		public virtual void onAltAction()
		{
			if (isVisible && altActionBtn != null) onButtonPress(altActionBtn );
		}

		public virtual void onForward()
		{
			if (isVisible && forwardBtn != null) onButtonPress(forwardBtn);
		}
	
		public virtual void onBackward()
		{
			if (isVisible && backwardBtn != null) onButtonPress(backwardBtn);
		}
	
		public virtual void onRight()
		{
			if (isVisible && rightBtn != null) onButtonPress(rightBtn);
		}
	
		public virtual void onLeft() 
		{
			if (isVisible && leftBtn != null) onButtonPress(leftBtn);
		}
		
		public virtual void onGUI()
		{
			if (!isVisible) return;
			
			// The skin is fetched once and cached. If the skin item is not in the tree yet, this
			// frame draws nothing and the next frame tries again.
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
				else
				{
					gSkin = GUI.skin; // Default, use the current Unity skin
				}
				
				if (gSkin == null) return;
			}
			
			// Pass i draws the child whose displayIndex is i. With indexes from addDisplayObject,
			// each child is drawn once and the first-added child ends up at the back; three
			// children take nine checks and are drawn as indexes 0, 1, 2.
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
		}
	}
}
