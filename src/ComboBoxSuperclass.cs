/*
 * Draws a combo box with Unity's immediate-mode GUI: a header button shows the current entry, and
 * while open a scrolling list of entries sits directly below it. setComboBoxSettings and setFont
 * only store settings. onGUI resolves the skins and styles on its first usable frame and caches
 * them, then draws the header, the selection label and the list each frame. Clicking a row stores
 * its index, closes the list and calls onSelectReturn. The list also closes whenever the mouse
 * leaves the header-plus-list area.
 */
using UnityEngine;

namespace TorroNor{
	public class ComboBoxSuperclass : DisplayObject {

        public delegate void SelectReturnFunction();
		
		/// <summary>
		/// When left empty, GUI.skin supplies the font skin instead of a FacadeManager lookup.
		/// </summary>
		string fontSkinPath = "";
		string fontStyleName = "";
		
		string activeStyleName = "";
		string boxStyleName = "";
		string listItemStyleName = "";
		string scrollBarStyleName = "";
		
		/// <summary>
		/// Rows are spaced itemHeight + itemGap apart. With these defaults that is 16, so row 3
		/// starts at y = 48 inside the scroll view.
		/// </summary>
		float itemHeight = 14.0f;
		float itemGap = 2.0f;
		float scrollBarWidth = 20.0f;
		float dropDownHeight = 100.0f;

        public SelectReturnFunction     onSelectReturn;         // Called when the value of the combobox is changed

		GUISkin fontSkin;
		GUIStyle fontStyle;
		GUIStyle lockedStyle;
		GUIStyle activeButtonStyle;
		GUIStyle boxStyle;
		GUIStyle listItemStyle;
		GUIStyle scrollBarStyle;
		
		Vector2 scrollPosition = Vector2.zero;
		/// <summary>
		/// While null, onGUI draws neither the selection label nor the list.
		/// </summary>
		string[] content;
		int currentIdx;
		Rect listLabelRect;
		Rect labelRect;
		bool hasLabelRect;
		
		bool isLocked;

        public int CurrentIndex
        { get { return currentIdx; } }

        public string CurrentValue
        {
            get {
                // An index past the end, or an empty array, yields "" rather than throwing.
                if (content != null && content.Length > currentIdx)
                { return content[currentIdx]; }
                return "";
            }
        }

		// Toggles whether the list of selectable elements is showing
		bool doShowList = false;
		public bool IsShowingDropdown{
			get{ return doShowList; }
		}
			
		public void setComboBoxSettings(
            string activeStyleName, 
            string listItemStyleName, 
            string boxStyleName,
            string scrollBarStyleName, 
            float dropDownHeight,
            float scrollBarWidth, 
            float itemHeight,
            float itemGap,
            string[] content){ setComboBoxSettings(activeStyleName, listItemStyleName, boxStyleName, scrollBarStyleName, dropDownHeight, scrollBarWidth, itemHeight, itemGap, content, null); }

        /// <summary>
        /// currentIdx is not reset here. A shorter new array can leave it past the end, which hides
        /// the label and makes CurrentValue return "".
        /// </summary>
        public void setComboBoxSettings(string activeStyleName, string listItemStyleName, string boxStyleName, string scrollBarStyleName, float dropDownHeight, float scrollBarWidth, float itemHeight, float itemGap, string[] content, SelectReturnFunction onSelectReturn)
		{
			
			this.activeStyleName = activeStyleName;
			this.boxStyleName = boxStyleName;
			this.listItemStyleName = listItemStyleName;
			this.scrollBarStyleName = scrollBarStyleName;
			this.dropDownHeight = dropDownHeight;
			this.scrollBarWidth = scrollBarWidth;
			this.itemHeight = itemHeight;
			this.itemGap = itemGap;
			this.content = content;
            this.onSelectReturn = onSelectReturn;
		}
		/// <summary>
		/// labelRect is offset from containingBox and listLabelRect from each row. Setting either
		/// makes both header and list use offset rects.
		/// </summary>
		public void setFont(string fontSkinPath, string fontStyleName, Rect labelRect, Rect listLabelRect){
			this.fontSkinPath = fontSkinPath;
			this.fontStyleName = fontStyleName;
			this.labelRect = labelRect;
			this.listLabelRect = listLabelRect;
			hasLabelRect = true;
		}
		
		public void setLock(bool isLocked){
			this.isLocked = isLocked;
		}
		
		/// <summary>
		/// Runs only in the frame gSkin is first resolved, so style names changed later are not
		/// re-read. The first custom style matching each name wins, and an empty name leaves that
		/// style null.
		/// </summary>
		void fetchStyles(GUISkin gSkin){
			activeButtonStyle = null;
			boxStyle = null;
			scrollBarStyle = null;
			listItemStyle = null;
			lockedStyle = null;
			// Fetch styles
			foreach(GUIStyle customStyle in gSkin.customStyles){
				if((activeButtonStyle == null) && (activeStyleName.Length != 0) && (customStyle.name == activeStyleName)){
					activeButtonStyle = customStyle;
				}
				if((boxStyle == null) && (boxStyleName.Length != 0) && (customStyle.name == boxStyleName)){
					boxStyle = customStyle;
				}
				if((scrollBarStyle == null) && (scrollBarStyleName.Length != 0) && (customStyle.name == scrollBarStyleName)){
					scrollBarStyle = customStyle;
				}
				
				if((listItemStyle == null) && (listItemStyleName.Length != 0) && (customStyle.name == listItemStyleName)){
					listItemStyle = customStyle;
				}
				
				// The locked style copies the header's own style but shows its active background
				// in the normal and hover states.
				if((lockedStyle == null) && (customStyle.name == guiStyleName)){
					lockedStyle = new GUIStyle(customStyle);
					lockedStyle.normal.background = customStyle.active.background;
				    lockedStyle.hover.background = customStyle.active.background;
				}
				
			}
		}
		void fetchFonts(GUISkin guiSkin){
			fontStyle = null;
			// With no font style name, the skin's default label style is used.
			if(fontStyleName.Length == 0){
				fontStyle = guiSkin.label;
				return;
			}
			foreach(GUIStyle customStyle in guiSkin.customStyles){
				if((fontStyle == null) && (fontStyleName.Length != 0) && (customStyle.name == fontStyleName)){
					fontStyle = customStyle;
					break;
				}
			}
		}
		
		
		public override void onGUI(){
			// Fetch GUISkin
			if(gSkin == null){
				if(skinPath.Length != 0){
					TreeItem rootItem = FacadeManager.Instance.getItem(skinPath);
					if(null != rootItem){ gSkin = FacadeManager.Instance.getItem(skinPath).Value.GUISkin; }
				}
				else{ gSkin = GUI.skin; }
				
				// Nothing is drawn until a skin resolves. Because gSkin stays null, the lookup is
				// retried next frame.
				if(gSkin == null){ return; }
				
				fetchStyles(gSkin);
			}
			// Fetch GUISkin
			if(fontSkin == null){
				if(fontSkinPath.Length != 0){
					TreeItem rootItem = FacadeManager.Instance.getItem(fontSkinPath);
					if(null != rootItem){ fontSkin = rootItem.Value.GUISkin; }
				}
				else{ fontSkin = GUI.skin; }
				if(fontSkin == null){ return; }
				fetchFonts(fontSkin);
			}
			
			// SET UP ALPHA
			float previousGUIAlpha = GUI.color.a;
			if(currentAlpha != previousGUIAlpha){
				setGUIAlpha(currentAlpha);
			}
			
			
			// Draw combo header button
			GUI.skin = gSkin;
			// The header toggles the list. While open it uses activeButtonStyle, and while closed
			// the base guiStyleName.
			if(!isLocked){
				if(doShowList){
					if(GUI.Button(containingBox, labelText, activeButtonStyle)){
						doShowList = false;
					}
				}
				else if(GUI.Button(containingBox, labelText, guiStyleName)){
					doShowList = true;
				}
			}
			else{
				// Locked boxes draw a non-clickable label, and the list below is skipped too.
				GUI.Label(containingBox, labelText, lockedStyle);
			}
			
			
			// fontStyle belongs to fontSkin, so the skin is switched for the label and switched
			// back straight after.
			GUI.skin = fontSkin;
			if(content != null && content.Length > currentIdx){
				if(hasLabelRect){ // There is a unique rectangle to draw the current selection label in
					Rect curLabelRect = labelRect;
					// For example, labelRect (4,2) on a box at (100,50) draws the label at
					// (104,52).
					curLabelRect.y += containingBox.y;
					curLabelRect.x += containingBox.x;
					GUI.Label(curLabelRect, content[currentIdx], fontStyle);
				}
				else{
					GUI.Label(containingBox, content[currentIdx], fontStyle);
				}
			}
			GUI.skin = gSkin;
			
			// Show list box
			if(doShowList && !isLocked){
				if(content != null){
					
					// Draw surrounding box and scrollingview
					Rect dropDownRect = containingBox;
					dropDownRect = new Rect(dropDownRect.x, containingBox.y + containingBox.height, containingBox.width, dropDownHeight);
					// Content height is entries × row pitch: 10 entries × 16 = 160, taller than
					// the default 100, so it scrolls. The width leaves room for the always-shown
					// vertical scrollbar.
					Rect localScrollView = new Rect(0,0,containingBox.width - scrollBarWidth, content.Length * (itemHeight + itemGap));
					
					GUI.BeginGroup(dropDownRect, boxStyle);
					scrollPosition = GUI.BeginScrollView(
						new Rect(0, 0, dropDownRect.width, dropDownRect.height), 
						scrollPosition, localScrollView,false, true);
					
					
					// Cycle through drop down entrie
					for(int i = 0; i < content.Length; i++){
						Rect curItemRect = new Rect(0,i * (itemHeight + itemGap), containingBox.width - scrollBarWidth, itemHeight);
						// The empty button is the clickable row, and its text is drawn over it
						// with fontStyle.
						if(GUI.Button(curItemRect, "", listItemStyle)){
							currentIdx = i;
							doShowList = false;
                            if (onSelectReturn != null)
                            { onSelectReturn(); }
						}
						
						// Draw content
						GUI.skin = fontSkin;
						if(hasLabelRect){ // There is a unique rectangle to draw the current selection label in
							Rect curLabelRect = listLabelRect;
							curLabelRect.y += curItemRect.y; // Add container rect
							curLabelRect.x += curItemRect.x; // Add container rect
							// Check to make sure current label rect is going to fit
							curLabelRect.width = Mathf.Min(curItemRect.width, curLabelRect.width);
							GUI.Label(curLabelRect, content[i], fontStyle);
						}
						else{
							GUI.Label(curItemRect, content[i], fontStyle);
						}
						GUI.skin = gSkin;
					}
					
					GUI.EndScrollView();
					GUI.EndGroup();
					
					// Pass ownership back to this when the mouse leaves the region
					Vector2 absolutePos = getAbsolutePosition();
					// Input.mousePosition counts y up from the bottom, while GUI rects count down
					// from the top, so y is flipped.
					Vector2 mousePos =  new Vector2(Input.mousePosition.x,Screen.height - Input.mousePosition.y);
					// The region covers header and list in screen space, using the positions
					// accumulated through parent display objects.
					Rect adjDropDownRect = new Rect(absolutePos.x, absolutePos.y, containingBox.width, containingBox.height + dropDownHeight);
					if(adjDropDownRect.Contains(mousePos) == false){
						doShowList = false;
					}
				}
			}
			
			// Revert previous alpha
			if(currentAlpha != previousGUIAlpha){
				setGUIAlpha(previousGUIAlpha);
			}
		}
	}
}
