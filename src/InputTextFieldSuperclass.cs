/*
 * Draws an IMGUI text field whose typed text can be checked against a regular expression, or a
 * read-only label when locked. The label text doubles as a placeholder: it seeds both the current
 * and starting text, and onGUI clears it on the first frame the field gains keyboard focus. Edits
 * are accepted or rejected each frame by the rule set in setTextFieldInputRules, and child display
 * objects are drawn after the field in displayIndex order.
 */
using UnityEngine;
using System.Text.RegularExpressions;

namespace TorroNor{
	public class InputTextFieldSuperclass : DisplayObject {
		
		public override string labelText{
			get { return _labelText; }
			// Setting the label also resets the placeholder, so the next focus clears this new
			// text.
			set { _labelText = value; currentText = value; startingText = value; }
		}
		
		public override void initLocalisation ()
		{
			base.initLocalisation ();
			
			currentText = labelText;
			startingText = labelText;
		}
		
		protected string currentText;
		
		
		protected string startingText;
		
		public bool isLocked = false;
		
		protected Regex regExp = null;
		
		protected bool doDenyInvalidInput = false;
		public virtual void setTextFieldInputRules(Regex regExp, bool doDenyInvalidInput){
			this.regExp = regExp;
			this.doDenyInvalidInput = doDenyInvalidInput;
			
			// Under the deny rule, existing text that fails the new expression is cleared at once
			// rather than kept.
			if (doDenyInvalidInput && !isContentValid(currentText)){
				if (Debug.isDebugBuild){
					Debug.Log("Text [" + currentText + "] on [" + name + "] was not allowed by new ruleset [" + regExp + "]" );
				}
				
				currentText = "";
			}
		}
		
		
		protected string previousControlName;
		
		public virtual bool isTextFieldValid(){
			return isContentValid(currentText);
		}
		
		protected bool isContentValid(string content){
			// No expression means every content, including empty text, counts as valid.
			if (regExp == null)
				return true;
			
			return regExp.IsMatch(content);
		}
		
		
		public virtual string getCurrentContents(){
			return currentText;
		}
		
		public virtual void setLock(bool isLocked){
			this.isLocked = isLocked;
		}
		
		public virtual void onGainFocus(){
			// Clears only while the field still shows the placeholder text; edited text survives
			// refocusing.
			if (currentText == startingText)
				currentText = "";
		}
		public override void onGUI ()
		{
			if (!isVisible)
				return;
			
			
			string focusedControlName = GUI.GetNameOfFocusedControl();
			// Focus gain is detected as the focused control name changing to this object's name
			// between frames, which works because the field is registered under that name before
			// it is drawn.
			if (previousControlName != focusedControlName && focusedControlName == this.name){
				onGainFocus();
			}
			
			if (gSkin == null){
				if (skinPath.Length > 0){
					TreeItem skinItem = FacadeManager.Instance.getItem(skinPath);
					if (skinItem != null)
						gSkin = FacadeManager.Instance.getItem(skinPath).Value.GUISkin;
				}
				if (gSkin == null){
					gSkin = GUI.skin;
				}
			}
			
			float previousAlpha = GUI.color.a;
			if (currentAlpha != previousAlpha){
				setGUIAlpha(currentAlpha);
			}
			
			GUI.skin = gSkin;
			
			
			if (!isLocked){
				GUI.SetNextControlName(this.name);
				string newtext = GUI.TextField(containingBox, currentText, guiStyleName);
				// With no expression every edit is taken; with one, the text must have changed
				// and, when invalid input is denied, must match, otherwise the previous text is
				// drawn again next frame.
				if (regExp == null ||(currentText != newtext 
				    && (!doDenyInvalidInput || isContentValid(newtext)))){
					currentText = newtext;
					_labelText = newtext; 
				}
			}else{
				GUI.Label(containingBox, currentText, guiStyleName);
			}
			
			// Draws children in displayIndex order by scanning for each index from 0 to Count - 1;
			// children whose index lies outside that range are not drawn.
			for (int childrenIndex = 0; childrenIndex < displayChildren.Count; childrenIndex++){
					
				foreach (DisplayObject child in displayChildren){
					if (child.displayIndex == childrenIndex)
						child.onGUI();
				}
			}
			
			
			previousControlName = focusedControlName;
			if (currentAlpha != previousAlpha){
				setGUIAlpha(previousAlpha);
			}
		
		}
		
	}
}
