using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace TorroNor{


	public class DisplayObject : TreeItem{

        public delegate void ReturnFunction();
		
		#region Variables
		//***************************** SCREEN PROPERTIES ******************************;
		public string name;									// The name of this component
		public ScreenSuperclass parentScreen;							// The screen to which this component belongs
        protected string _labelText = "";

		public string guiStyleName = "";					// Named style to display this component

		public string skinPath = "";						// Path of skin in FacadeManager enclave

		protected GUISkin gSkin;							// Skin used to display this component
		
        protected TreeItem _rectItem;
		protected TreeItem rectItem{									// Treeitem representation of this display object's display rect
			get{
				if (_rectItem == null){
					_rectItem = getItem("rect", TreeItem.CreationMode.CreateIfNotExist);
					_rectItem.isAttribute = true;
				}
				return _rectItem;
			}
			set{ _rectItem = value; }
		}

		public Rect containingBox{										// The location and size which this object will display labels and children objects in
			get{
				return rectItem.Value.Rect;
			}
			set{

				rectItem.Value.Rect = value;

			}
		}												
		protected Rect startRect;							// The starting rectangle for movement calcs
		protected Rect targetRect;							// The target rectangle for movement calcs
		
		public int displayIndex;							// Sorting index for display
		protected int currentChildDisplayIdx;				// Current child display index. Incremented when a new child is added
		public Vector2 absolutePos;							// The current absolute position


        //***************************** ANIMATION PROPERTIES *****************************;
		public EMoveState currentMovementState;				// Is animated and type of movement currently occuring
		protected ReturnFunction onMoveComplete;

		protected bool hasAddedEmphasis;						// Is the component emphasised

        // VISIBILITY
		public bool isVisible;								// Is the component visible

		protected float targetAlpha = 1.0f;						// The target alpha of the containing box this tick
		public float currentAlpha = 1.0f;					// Alpha of the containing box this tick
		protected float previousAlpha = 1.0f;					// Alpha of containing box on the last tick

		
		// MOVEMENT
        protected float moveTime;							// The time to reach the target destination
		protected float currentMoveTime;					// The current movement time elapsed since starting


		#endregion Variables


        private DisplayObject _displayParent;
        public DisplayObject DisplayParent
        { get {
                if (_displayParent != null)
                { return _displayParent; }
                if (parent is DisplayObject)
                { _displayParent = parent as DisplayObject; }
                return _displayParent;
            }
        }

        protected List<DisplayObject> displayChildren;

        public DisplayObject()
        { 
			// Set up variables
			displayChildren = new List<DisplayObject>();
		}

        protected ScrollBarSuperclass scrollBar;


		public virtual string labelText{
			get{ 
				return _labelText;
			}
			set{ 
				_labelText = value;
			}
		}
		
		// INITIALISE
		public override void init ()
		{
			// Locate this components parent
			TreeItem treeParent = this;
			do {
				treeParent = treeParent.parent;
			} while((treeParent is ScreenSuperclass == false) && (treeParent != null));
			if(treeParent == null){
				Debug.LogError("Component group [" + name +"] has no parent screen!");
			}
			else{
				parentScreen = treeParent as ScreenSuperclass;
			}

			// Fetch basic parameters
			name = stringOrChildItem("name", getId());

			labelText = stringOrChildItem("labelText", labelText);

			guiStyleName = stringOrChildItem("guiStyleName", guiStyleName);

			
			skinPath = stringOrChildItem("skinPath", skinPath);
			if(skinPath.Length == 0){
				skinPath = Facades<ScreenFacade>.Instance.defaultSkinPath;
			}

			initChildren();

			displayChildren = new List<DisplayObject>();
			currentChildDisplayIdx = 0;

			// Initalise values
			currentMovementState = EMoveState.STATIC;

			// Fetch children sprites
			foreach(TreeItem childItem in items){
				if(childItem is DisplayObject){
					addDisplayObject(childItem as DisplayObject);
				}
			}
		}
		
		// Manual init for code uses
		public virtual void init(string name, Rect containingBox, string labelText, string skinLocation, string guiStyleName){
			// Save display parameters
			this.name = name;
			this.containingBox = containingBox;
			this.guiStyleName = guiStyleName;
			this.skinPath = skinLocation;
			this.labelText = labelText;
			
			// Initalise values
			displayChildren = new List<DisplayObject>();
			currentMovementState = EMoveState.STATIC; 

			
			if(parentScreen != null){ return; }
			
			// Locate this components parent
			TreeItem treeParent = this;
			do {
				treeParent = treeParent.parent;
			} while((treeParent is ScreenSuperclass == false) && (treeParent != null));
			if(treeParent == null){
				Debug.LogError("Component group [" + name +"] has no parent screen!");
			}
			else{
				parentScreen = treeParent as ScreenSuperclass;
			}
		}
		
		// STRING OR CHILD ITEM
		private string stringOrChildItem(string childTreeItemName, string stringToUseIfNull){
			TreeItem childItem = getItem(childTreeItemName);
			if(childItem != null){ return childItem.Value.String; }
			return stringToUseIfNull;
		}

		// Attempt to fetch labelText from localisation screen. If exists, override
		protected TreeItem localisationGroup;
		public virtual void initLocalisation(){
			if(parentScreen == null){ return; }
			if(parentScreen.localisationScreen == null){ return; }

			localisationGroup = parentScreen.localisationScreen.getItem(name);
			
			if((labelText == null) || (labelText.Length == 0)){
				if(localisationGroup != null){
					labelText = localisationGroup.Value.String;
				}
				else{
					labelText = "";
				}
			}

			// Fetch children localisation strings
			foreach(DisplayObject childObject in displayChildren) {
				childObject.initLocalisation();
			}

		}

		// CREATE COMPONENTS //
		public ComponentGroup createGroup(string name, Rect pos, string guiStyleName){
            return (ComponentGroup)createDisplayObject(name, pos, guiStyleName, "TorroNor.ComponentGroup");
		}
        public ButtonSuperclass createButton(string name, Rect box, string guiStyleName, string text, ButtonSuperclass.ClickReturnFunction onButtonPressReturn)
        {
            ButtonSuperclass newButton = (ButtonSuperclass)createDisplayObject(name, box, guiStyleName, "TorroNor.ButtonSuperclass", text);
            newButton.onButtonPressReturn = onButtonPressReturn;
			return newButton;
        }

        public AnimatedComponentGroup createAnimation(string name, Rect box, string guiStyleName, int fps)
        {
            AnimatedComponentGroup animation = (AnimatedComponentGroup)createDisplayObject(name, box, guiStyleName, "TorroNor.AnimatedComponentGroup");
            animation.changeFPS(fps);
            return animation;
        }		
		
		public TextFieldSuperclass createTextField(string name, Rect box, string guiStyleName, string text){
			return (TextFieldSuperclass)createDisplayObject(name, box, guiStyleName, "TorroNor.TextFieldSuperclass", text);
		}

        public InputTextFieldSuperclass createInputTextField(string name, Rect box, string guiStyleName, string text)
        {
            return (InputTextFieldSuperclass)createDisplayObject(name, box, guiStyleName, "TorroNor.InputTextFieldSuperclass", text);
		}

        public DisplayObject createDisplayObject(string name, Rect pos, string guiStyleName, string type, string labelText = "")
        {
            DisplayObject newObject = (DisplayObject)getItem(name, TreeItem.CreationMode.Create, false, type);
            addDisplayObject(newObject);
            newObject.init(name, pos,labelText, skinPath, guiStyleName);
            return newObject;
        }
		// ADD CHILDREN //
        public virtual void addAnimatedComponentGroup(AnimatedComponentGroup animatedComponentGroup)
        { addDisplayObject(animatedComponentGroup); }
		public virtual void addComponentGroup(ComponentGroup componentGroup){
			addDisplayObject(componentGroup);
		}

        public virtual void addButton(ButtonSuperclass btn)
        {
            addDisplayObject(btn);
        }

		public virtual void addTextfield(TextFieldSuperclass tf){
			addDisplayObject(tf);
		}
		
		public virtual void addInputTextfield(InputTextFieldSuperclass tf){
			addDisplayObject(tf);
		}

		public virtual void addDisplayObject(DisplayObject newChild){
			if(!hasItem(newChild.getId())){
				addItem(newChild); // Make sure we're adding a new item
			}

			if(!displayChildren.Contains(newChild)){
				displayChildren.Add(newChild);
				newChild.displayIndex = currentChildDisplayIdx;
				currentChildDisplayIdx += 1;
			}
		}

        public virtual void addScrollBar(ScrollBarSuperclass sB)
        {scrollBar = sB;}

		// Set the visibility and alpha of this component
		public virtual void setVisiblity(bool isShowing){
			if((localisationGroup == null) && (parentScreen != null) && (parentScreen.localisationScreen != null)){
				localisationGroup = parentScreen.localisationScreen.getItem(name);
				
				if(localisationGroup != null){
					if((labelText == null) || (labelText.Length == 0)){
						labelText = localisationGroup.Value.String;
					}
				}
			}


			isVisible = isShowing;

			// Reset emphasis
			if(isShowing == false){
				hasAddedEmphasis = false;
			}

			foreach(DisplayObject displayObj in displayChildren){
				if(displayObj != null){
					displayObj.setVisiblity(isShowing);
				}
			}
		}
		
        public virtual void resize(float newWidth, float newHeight)
        {
            containingBox = new Rect(containingBox.x, containingBox.y, newWidth, newHeight);
		}

        // Move component to new position
        public void move(float targetAlpha, float moveTime){
			move (containingBox, moveTime, null, targetAlpha);
		}
		
		public void move(float targetAlpha, float moveTime, DisplayObject.ReturnFunction	onMoveComplete){
			move (containingBox, moveTime, onMoveComplete, targetAlpha);
		}
		
		public void move(Rect target, float moveTime){
			move (target, moveTime, null);
		}
		
		public void move(Rect target, float moveTime, DisplayObject.ReturnFunction	onMoveComplete){
			move (target, moveTime, onMoveComplete, 1.0f); // Fully visible
		}

		public void move(Rect target, float moveTime, float targetAlpha){
			move (target, moveTime, null, targetAlpha);
		}

		public virtual void move(Rect target, float moveTime, DisplayObject.ReturnFunction onMoveComplete, float targetAlpha){


			// Set up return function
			this.onMoveComplete = onMoveComplete;

			// Prepare for position lerp
			this.moveTime = moveTime;
			
			// Set up alpha lerp
			this.targetAlpha = targetAlpha;
			previousAlpha = currentAlpha;

			// Prepare for position lerp
			currentMovementState = EMoveState.MOVING;
			targetRect = target;
			startRect = containingBox;
			currentMoveTime = 0;
		}
		
		// Move complete action
		public virtual void moveComplete(){
			#region RETURN_FUNCTION
			if(onMoveComplete != null){
				onMoveComplete();
			}
			#endregion
		}

		// ADD EMPHASIS
		public virtual void addEmphasis(){
			hasAddedEmphasis = true;
		}

		// REMOVE EMPHASIS
		public virtual void removeEmphasis(){
			hasAddedEmphasis = false;
		}

		// Sets up the GUI alpha for labels
		protected void setGUIAlpha(float alpha){
			Color tempCol = GUI.color;
			tempCol.a = alpha;
			GUI.color = tempCol;
		}
		
		public virtual void onGUI(){		
			if(!isVisible){ return; }

			// Fetch GUISkin
			if(gSkin == null){
				if(skinPath.Length != 0){
					TreeItem rootItem = FacadeManager.Instance.getItem(skinPath);
					if(rootItem != null){ gSkin = rootItem.Value.GUISkin; }
				}
				else{ gSkin = GUI.skin; }

				if(gSkin == null){ return; }
			}

			
			// SET UP ALPHA
			float previousGUIAlpha = GUI.color.a;
			if(currentAlpha != previousGUIAlpha){
				setGUIAlpha(currentAlpha);
			}


            // ADD EMPHASIS RECT
			if(hasAddedEmphasis){
                Rect emphasisRect = containingBox;
				emphasisRect = new Rect(emphasisRect.x - containingBox.width * 0.1f , containingBox.y - containingBox.height * 0.1f, containingBox.width * 1.2f, containingBox.height * 1.2f);
                GUI.Label(emphasisRect, "", guiStyleName);
			}

			GUI.skin = gSkin;
            GUI.BeginGroup(containingBox, labelText, guiStyleName);

            // Display children
            for (int i = 0; i < displayChildren.Count;i++ )
			{
				foreach(DisplayObject child in displayChildren)
				{
					if(child.displayIndex == i)
					{
						child.onGUI();
					}
				}
			}

            // Do some scroll bar display tricks
            if (scrollBar != null)
            {
                scrollBar.scrollBarValue = GUI.VerticalScrollbar(scrollBar.containingBox, scrollBar.scrollBarValue, scrollBar.size, scrollBar.topValue, scrollBar.bottomValue);
            }
            
            GUI.EndGroup();

			// Revert previous alpha
			if(currentAlpha != previousGUIAlpha){
				setGUIAlpha(previousGUIAlpha);
			}
			
		}
		
		// PATH OPERATIONS //
		public void addRemoveEmphasisOn(Stack<string> path, bool doAdd){
			if(path.Count == 0){
				hasAddedEmphasis = doAdd;
				return;
			}

			string currentPathElement = path.Pop();
			foreach(DisplayObject child in displayChildren){
				if(child.name == currentPathElement){
					child.addRemoveEmphasisOn(path, doAdd); // Delegate to the next path element child
				}
			}
		}
		
		// BUTTON SEARCH AND ACTION //
		public virtual ButtonSuperclass getButtonOver(Vector2 absPos, Vector2 mousePos){

			absPos = new Vector2(absPos.x + containingBox.x,absPos.y + containingBox.y);

			// Check children
			Rect buttonRect;
			foreach(DisplayObject child in displayChildren){
				if(child.isVisible){

                    ButtonSuperclass button = child as ButtonSuperclass;
                    if (button != null && !button.isLocked)//Child is a button
                    {
                        buttonRect = new Rect(absPos.x + button.containingBox.x, absPos.y + button.containingBox.y, button.containingBox.width, button.containingBox.height);
                        if (buttonRect.Contains(mousePos))
                        {
                            return button;
                        }
                    }
                    else
                    {
                        button = child.getButtonOver(absPos, mousePos);
                        if (button != null){
                            return button;
                        }
                    }

                }
            }
            return null;
		}

		// ABSOLUTE POSITION //
		public virtual Vector2 getAbsolutePosition(){

			Vector2 absolutePos =  new Vector2(containingBox.x,containingBox.y);
			// This object has parent
			if(DisplayParent != null){
				absolutePos += DisplayParent.getAbsolutePosition();
			}
			return absolutePos;
		}
		
		public virtual void onButtonPress(ButtonSuperclass btnPressed){
            if (btnPressed.isLocked || btnPressed.currentMovementState == EMoveState.MOVING) return;
			parentScreen.onButtonPress(btnPressed);
		}
		
		// Rect lerp with ratio
		public static Rect lerpRect(Rect start, Rect end, float ratio){
            ratio = Mathf.Max(0.0f, Mathf.Min(1.0f, ratio));
			Rect lerpResult = new Rect{
				x = start.x + (end.x - start.x) * ratio,
				y = start.y + (end.y - start.y) * ratio,
				width = start.width + (end.width - start.width) * ratio,
				height = start.height + (end.height - start.height) * ratio
			};
			return lerpResult;
		}
		

		
		public virtual void update(){
			if(!isVisible){ return; }
			// Update children
			foreach(DisplayObject childObj in displayChildren){
				childObj.update();
			}

            // UPDATE POSITION
			updateMovement();
		}

        // Movement update
        protected void updateMovement(){ // Handles logic for moving this element
			if(currentMovementState == EMoveState.MOVING){
                currentMoveTime += ScreenFacade.realDeltaTime;
				float ratio = Mathf.Min(1.0f, Mathf.Max(0.0f, currentMoveTime / moveTime)); // LERP MOVE //
				containingBox = lerpRect(startRect, targetRect, ratio);
				
				// LERP ALPHA
				currentAlpha = Mathf.Lerp(previousAlpha, targetAlpha, ratio);

				if(ratio >= 1.0f){ // Move complete
                    currentMovementState = EMoveState.STATIC;
					moveComplete();
				}
			}
		}
	}
}
