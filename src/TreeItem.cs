/*
 * Holds a tree of named items, each owning a Value, that callers address by dot-separated paths
 * such as "a.b.c"; lookup compares ids by hash code and, unless disabled, moves a child one step
 * forward when its use count overtakes its predecessor's. Paths become stacks that the internal
 * lookup and create methods pop one segment per level, creating missing items on request. Trees
 * can be merged, overlaid, cloned, serialized to a short id string or saved to XML, where
 * setDoSave must compute the save flags before the elements are built. Update methods named on any
 * item are registered in the root's list and invoked by reflection from the root's Update. Events
 * are routed to a target GameItem or TreeItem and reported to one static hook shared by all items.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Reflection;
using System;
using UnityEngine;

namespace TorroNor{

	public class TreeItem {
		/// <summary>
		/// Receives the dispatching item's id, the target child's value string, the event item's id
		/// and the value string of its "event" child, in that order.
		/// </summary>
		public delegate void EventHookCallback( string originId, string targetId, string eventText, string valueText);
		/// <summary>
		/// Static, so one callback serves every tree; while it is null, events are dispatched
		/// without being reported.
		/// </summary>
		static EventHookCallback eventHookCallback = null;



		/// <summary>
		/// Replaces any callback set before, and passing null turns reporting off.
		/// </summary>
		static public void SetEventHookCallback(EventHookCallback eventHookCallback) {
			TreeItem.eventHookCallback = eventHookCallback;
		}



		static char HALT 			= 'H'; // a tree save stops checking for dirty values at this item, regardless of whether or not it is dirty
		static char SKIP 			= 'S'; // a tree save doesn't save this item, or any of its children
		static char FORCE 			= 'F'; // a tree save saves this item and all of its children, regardless of isDirty states
		static char WRITE_IF_CHANGED= 'W'; // a tree save saves this item only if it or a child are dirty. Items have this value by default

		/// <summary>
		/// The constructor matches this against the simple name of a parameter type, so any type
		/// named TreeItem in any namespace qualifies.
		/// </summary>
		static string TREE_ITEM_NAME = "TreeItem";





		/// <summary>
		/// Filled on the item reached through RootParent when a method is registered, so in a built
		/// tree the root holds the entries; addItem moves a detached subtree's list onto the new
		/// root.
		/// </summary>
		List<UpdatePair> 		updateMethods;
		string 					_id				= "unnamedTreeItem";
		/// <summary>
		/// Stays 0 until id is assigned, so an item built with new and never named compares as hash
		/// 0, not as the hash of the default name.
		/// </summary>
		int 					_idHash;
		Value 					_val;
		/// <summary>
		/// Order matters because lookups return the first child with a matching id and bubble
		/// sorting reorders the list.
		/// </summary>
		LinkedList<TreeItem> 	_items 			= new LinkedList<TreeItem>();




		public TreeItem 	parent;
		/// <summary>
		/// Consulted by setDoSave and getItemXMLData to decide whether this item and its value are
		/// written.
		/// </summary>
		public char 		saveRule 		= WRITE_IF_CHANGED;
		/// <summary>
		/// Governs reordering of this item's own children during path lookups from it; initChildren
		/// turns it off while children initialize.
		/// </summary>
		public bool 		doBubbleSort 	= true;
		/// <summary>
		/// A scratch flag written by setDoSave and read by getItemXMLData, so it is current only
		/// right after a setDoSave pass.
		/// </summary>
		public bool 		doSave;
		/// <summary>
		/// Attribute items are written as XML attributes of their parent instead of child elements,
		/// and cannot be the root of createSaveXML.
		/// </summary>
		public bool 		isAttribute;
		/// <summary>
		/// Incremented on each path lookup or creation that passes through this item; a higher
		/// count lets it overtake its preceding sibling.
		/// </summary>
		public int 			useCount;
		/// <summary>
		/// Counts the siblings skipped on the way here, summed over every level of the last path
		/// that reached this item; for "a.b", where a is the second child and b the third, a gets 1
		/// and b gets 3.
		/// </summary>
		public int 			levelAccumulator;
		





		/// <summary>
		/// Write-only, and it also caches the hash that every id comparison uses, so assigning the
		/// private field alone would leave lookups matching the old id.
		/// </summary>
		public string id{
			set{
				_id = value;
				_idHash = _id.GetHashCode();
			}
		}

		public string getId(){
			return _id;
		}

		/// <summary>
		/// Compares hash codes only, not the strings themselves, and a null id throws
		/// NullReferenceException.
		/// </summary>
		public bool IdEquals( string id ){
			return _idHash == id.GetHashCode();
		}
		public bool IdEquals( int idHash ){
			return _idHash == idHash;
		}

		public int IdHash {
			get{
				return _idHash;
			}
		}

		public Value Value {
			get{
				return _val;
			}
		}

		/// <summary>
		/// Walks the parent chain on every access, so its cost grows with the item's depth.
		/// </summary>
		public TreeItem RootParent {
			get{
				return findRootParent();
			}
		}

		/// <summary>
		/// Setting a name registers the matching methods with the root, and setting null or empty
		/// removes one registration of this item.
		/// </summary>
		public string updateMethodName {
			set{ setUpdateMethod(value); }
			get{ return _updateMethodName; }
		}

		string[] overlayTypeNames = { "", "merge", "add", "override" };




		/// <summary>
		/// None only looks items up, and Create searches every segment but the last, which is
		/// always created new. CreateIfNotExist searches every segment and creates only what is
		/// missing, and Force creates every segment without searching.
		/// </summary>
		public enum CreationMode {
			None,
			Create,
			CreateIfNotExist,
			Force
		}

		public IEnumerable<TreeItem> items{
			get{
				return _items;
			}
		}

		public int numItems{
			get{
				return _items.Count;
			}
		}

		//Once a method is set via this interface, it will be called every frame
		//until this method is called to set the method name to empty.
		//The method to call takes and returns nothing, e.g. void foo();
		string 					_updateMethodName = "";


		public TreeItem(){
			// Each item gets its own Value first, since createTreeItem sets Value.Owner right
			// after construction.
			_val = new Value();

			// get a list of all methods in this tree that have 1 TreeItem parameter
			foreach( MethodInfo minfo in GetType().GetMethods() ){
				// GetMethods returns public methods only, including this class's own one-parameter
				// ones such as addItem and receiveEvent; the collected list is what dispatchEvent
				// may invoke by name on this item.
				ParameterInfo[] ps = minfo.GetParameters();
				if ( ps.Length == 1 ){
					// Compares the simple type name, so a parameter typed as a subclass of
					// TreeItem is not collected.
					if ( ps[0].ParameterType.Name == TREE_ITEM_NAME ){
						Value.Methods.Add( minfo );
					}
				}
			}
		}

		/*------------------------------------------------------------------------------*/
		void setUpdateMethod( string methodName ){
			_updateMethodName = methodName;
			
			// An empty name only drops this item's first registration, because the stored name is
			// already cleared.
			if ( string.IsNullOrEmpty(_updateMethodName) ){
				removeUpdateMethod();
				return;
			}
			
			// Every public overload carrying the name is registered, and a registration made for
			// an earlier name stays in place.
			foreach( MethodInfo minfo in GetType().GetMethods() ){
				if ( minfo.Name == updateMethodName ){
					addUpdateMethod( minfo );
				}
			}
		}

		/*------------------------------------------------------------------------------*/
		void addUpdateMethod( MethodInfo method ){

			// The list is created lazily on whichever item is the root at this moment, so
			// registering before the item is attached puts the pair on the detached subtree's own
			// root.
			if ( RootParent.updateMethods == null ){
				RootParent.updateMethods = new List<UpdatePair>();
			}

			RootParent.updateMethods.Add( new UpdatePair(this,method) );
			
			Debug.Log( "Update Method [" + method.Name + "], from tree item [" + _id + "] was added" );
		}

		/*------------------------------------------------------------------------------*/
		void removeUpdateMethod(){

			List<UpdatePair> ups = RootParent.updateMethods;
			if ( ups == null ){
				return;
			}
			// Stops after the first pair for this item, so further pairs for it, such as other
			// overloads, stay registered.
			for( int i=0; i<ups.Count; i++ ){
				if ( ups[i].itemToUpdate == this ){
					UpdatePair removed = ups[i];
					RootParent.updateMethods.RemoveAt(i);
					Debug.Log( "Update Method [" + removed.methodToCall.Name + "], from tree item [" + removed.itemToUpdate._id + "], was removed" );
					return;
				}
			}
		}
		/*------------------------------------------------------------------------------*/
		// recurse through the tree and initiate all the items
		public virtual void init(){

			initChildren();
		}

		/*------------------------------------------------------------------------------*/
		// where each item does extra initialization
		public virtual void initChildren(){
			
			bool oldBubbleState = doBubbleSort;
			
			// prevent all children from bubbling up once initialized because when setting
			// the namedValue objects in factories, it causes them to bubble one step up with each process
			// and initializes them multiple times
			doBubbleSort = false;

			// Children initialize in list order, and init is virtual, so a subclass may do more
			// than recurse.
			LinkedListNode<TreeItem> current = _items.First;
			while( current != null ){
				current.Value.init();
				current = current.Next;
			}
			
			doBubbleSort = oldBubbleState;
		}

		/*------------------------------------------------------------------------------*/
		Stack<string> StackUp( string path ){

			// Splitting "a.b.c" gives three segments that are pushed last first, so Peek returns
			// "a" and each level pops one; an empty path yields one empty segment, not an empty
			// stack.
			string[] pathStrings = path.Split('.');
			int pathLength = pathStrings.Length;
			Stack<string> stack = new Stack<string>(pathLength);
			
			while( pathLength-- > 0 ){
				stack.Push( pathStrings[pathLength] );
			}

			return stack;
		}

		/*------------------------------------------------------------------------------*/
		public TreeItem getItem( string path ){
			return getItemInternal( StackUp(path), false, 0 );
		}

		public TreeItem getItem( string path,CreationMode create ){
			if ( create == CreationMode.None ){
				return getItemInternal( StackUp(path), false, 0 );
			}
			// Items created on the way are plain TreeItems, and only the last segment could take a
			// requested type.
			return createItemInternal( StackUp(path), create, false, typeof(TreeItem), 0 );
		}

		public TreeItem getItem( string path,CreationMode create, bool doRemove ){
			if ( create == CreationMode.None ){
				return getItemInternal( StackUp(path), doRemove, 0 );
			}
			return createItemInternal( StackUp(path), create, doRemove, typeof(TreeItem), 0 );
		}

		public TreeItem getItem( string path, CreationMode create, bool doRemove, string type ){
			if ( create == CreationMode.None ){
				return getItemInternal( StackUp(path), doRemove, 0 );
			}
			// FindType runs only when creating, and it throws when the type name cannot be
			// resolved.
			return createItemInternal( StackUp(path), create, doRemove, FindType(type), 0 );
		}


		/*------------------------------------------------------------------------------*/
		public TreeItem getItemInternal( Stack<string> path, bool doRemove, int level ){
			// Removal happens at the end item, so doRemove needs that item to have a parent; the
			// detached item is still returned.
			if ( path.Count == 0 ){
				if ( doRemove ){
					parent.removeItem(this);
				}
				return this;
			}

			LinkedListNode<TreeItem> previousItemNode = null;

			
			LinkedListNode<TreeItem>	childItemNode 	= _items.First;
			string						pathItem 		= path.Peek();
			// The segment's hash is computed once and compared to each child's cached hash.
			int							pathItemHash	= pathItem.GetHashCode();
			while( childItemNode != null ){
				
				TreeItem childItem = childItemNode.Value;
				
				if ( childItem.IdEquals(pathItemHash) ){
					
					childItem.useCount++;
					childItem.levelAccumulator = level;
					
					// Moves the child only one position per lookup, and only when its count
					// strictly exceeds its predecessor's; with counts 5 and 5, the second becomes
					// 6 and swaps ahead.
					if ( doBubbleSort && previousItemNode != null && childItem.useCount > previousItemNode.Value.useCount ){
						// bump up this item in the list to the extent of its usefulness
						_items.Remove( childItemNode );
						_items.AddBefore( previousItemNode, childItemNode );
					}
					
					path.Pop();
					// Returns straight after any reordering, so the scan never continues over the
					// changed list, and level carries the skipped-sibling total down.
					return childItem.getItemInternal( path, doRemove, level ); //next
				}
				
				// Counts each sibling passed before the match, for levelAccumulator.
				level++;
				previousItemNode = childItemNode;
				childItemNode = childItemNode.Next;
			}
			
			// didn't find a match, returning nothing :(
			return null;
		}


		/*------------------------------------------------------------------------------*/
		public TreeItem createItemInternal( Stack<string> path, 
											CreationMode create, 
											bool doRemove, 
											Type type, 
											int level ){

			// At the end of the path, the item reached or created is returned, removed from its
			// parent first when doRemove is set.
			if ( path.Count == 0 ){
				
				if ( doRemove ){
					parent.removeItem(this);
				}
				
				return this;
			}
			
			// if this is create only, skip searching the tree
			if ( create != CreationMode.Force && path.Count != 1 || create == CreationMode.CreateIfNotExist ){
				
				// The search above runs because && binds before ||; with Create and "a.b", "a" is
				// searched, but "b" is always added, even beside an existing "b" with the same id.
				LinkedListNode<TreeItem> previousItemNode = null;
				
				
				LinkedListNode<TreeItem>	childItemNode 	= _items.First;
				string						pathItem 		= path.Peek();
				int							pathItemHash	= pathItem.GetHashCode();
				
				while( childItemNode != null ){
					
					TreeItem childItem = childItemNode.Value;
					
					if ( childItem.IdEquals( pathItemHash ) ){
						
						childItem.useCount++;
						
						childItem.levelAccumulator = level;
						
						if ( doBubbleSort && previousItemNode != null && childItem.useCount > previousItemNode.Value.useCount ){
							// bump up this root item in the list to the extent of its usefulness
							_items.Remove( childItemNode );
							_items.AddBefore( previousItemNode, childItemNode );
						}
						
						path.Pop();
						return childItem.createItemInternal( path, create, doRemove, type, level ); //next
					}
					level++;
					previousItemNode = childItemNode;
					childItemNode = childItemNode.Next;
				}
			}
			//finished searching
			

			
			TreeItem newChildItem = createTreeItem( path.Peek(), path.Count == 1 ? type : typeof(TreeItem) );
			// The new child counts as used once and takes the requested class only as the final
			// segment; every remaining segment below it is created with Force, since a fresh item
			// has no children to search.
			newChildItem.useCount++;
			newChildItem.levelAccumulator = level;
			// Added without merge, so with Create or Force an item with the same id is appended
			// beside any existing one, and path lookups return whichever comes first in the list.
			addItem( newChildItem );
			
			path.Pop();
			return newChildItem.createItemInternal( path, CreationMode.Force, doRemove, type, level ); //next
		}


		/*------------------------------------------------------------------------------*/
		public static TreeItem createTreeItem( 	string id ){
			return createTreeItem(id,typeof(TreeItem),true,null);
		}

		public static TreeItem createTreeItem( 	string id, string type ){
			return createTreeItem(id,FindType(type),true,null);
		}

		public static TreeItem createTreeItem( 	string id, Type type ){
			return createTreeItem(id,type,true,null);
		}

		public static TreeItem createTreeItem( 	string id, string type, bool doBubbleSort ){
			return createTreeItem(id,FindType(type),doBubbleSort,null);
		}

		public static TreeItem createTreeItem( 	string id, Type type, bool doBubbleSort ){
			return createTreeItem(id,type,doBubbleSort,null);
		}

		public static TreeItem createTreeItem( 	string id, string type, bool doBubbleSort, TreeItem parent ){
			return createTreeItem(id,FindType(type),doBubbleSort,parent);
		}

		public static TreeItem createTreeItem( 	string id, Type type, bool doBubbleSort, TreeItem parent ){

			// The type needs a public parameterless constructor and must be TreeItem or derive
			// from it, or the call or the cast throws.
			TreeItem child = (TreeItem) Activator.CreateInstance(type);

			// Assigned through the property so the cached hash is set.
			child.id = id;

			child.doBubbleSort = doBubbleSort;

			// Only the back reference is set and the parent's list is unchanged, so callers still
			// attach the item with addItem.
			child.parent = parent;

			child.Value.Owner = child;

			return child;
		}

		/*------------------------------------------------------------------------------*/
		public static Type FindType( string type ) {

			// A name without a dot is looked up case-insensitively in every loaded assembly, and
			// the first match wins.
			if ( !type.Contains(".") ){//no namespace
				foreach(System.Reflection.Assembly assembly in System.AppDomain.CurrentDomain.GetAssemblies())
				{
					var t = assembly.GetType(type, false, true);
					if(t != null)
					{
						return t;
					}
				}
				throw new Exception("TreeItem \"" + type + "\" not found");
			} 


			Type fromType;
			try{
				// A dotted name goes to Type.GetType, which without an assembly qualifier searches
				// only the calling assembly and the core library, case-sensitively; any failure
				// becomes the same not-found exception.
				fromType = Type.GetType(type, true);
			} catch {
				throw new Exception("TreeItem \"" + type + "\" not found");
			}
			return fromType;
		}


		/*------------------------------------------------------------------------------*/
		public bool hasItem( string treeItemId ){
			
			// Checks direct children only, by id hash.
			return findChild( treeItemId ) == null ? false : true;
		}


		/*------------------------------------------------------------------------------*/
		LinkedListNode<TreeItem> findChild( string id ){
			
			LinkedListNode<TreeItem> itemNode = _items.First;
			
			while( itemNode != null ){
				if ( itemNode.Value.IdEquals(id) ){
					return itemNode;
				}
				
				itemNode = itemNode.Next;
			}
			
			return null;
		}


		/*------------------------------------------------------------------------------*/
		public void removeItem( string id ){
			LinkedListNode<TreeItem> node = findChild( id );
			
			if ( node != null ){
				// Only the first child with that id is removed, and its parent field is left as it
				// was.
				_items.Remove(node);
			}
		}

		/*------------------------------------------------------------------------------*/
		public void removeItem( TreeItem itemToRemove ){
			// LinkedList.Remove takes the first element equal to the item and does nothing when it
			// is absent.
			_items.Remove(itemToRemove);
		}


		/*------------------------------------------------------------------------------*/
		// this ADDS an item to the tree with an optional merge. 
		// if no item exists in the target tree, it is added normally.
		// if it does exist, and the item to be inserted has NO children,
		// it replaces the target item, so any values that were there before are replaced.
		// if the item to be inserted DOES have children, they are merged into the target tree
		// any values on the item to be inserted are ignored in this case
		public TreeItem addItem( TreeItem item ){
			return addItem(item,false);
		}
		/*------------------------------------------------------------------------------*/
		public TreeItem addItem( TreeItem item, bool doMerge ){
			
			// Looked up before anything is attached, so the search sees only children already
			// present.
			LinkedListNode<TreeItem> existingItemNode = findChild( item._id );

			// A subtree built on its own may carry registered update methods; they move to this
			// tree's root so that root's Update runs them.
			if ( item.updateMethods != null ){
				if ( RootParent.updateMethods == null ){
					RootParent.updateMethods = new List<UpdatePair>();
				}
				RootParent.updateMethods.AddRange( item.updateMethods );
				item.updateMethods = null;
				Debug.Log( "Update method list taken from [" + item._id + "] and added to [" + RootParent._id + "]" );
			}

			// no merge or no preexisting item
			if ( !doMerge || existingItemNode == null ){
				// With no merge the item is always appended, even when a child with the same id
				// exists.
				item.parent = this;
				_items.AddLast(item);
				return item;
			}

			// already in the tree 
			if ( item != existingItemNode.Value ){
				// For a leaf, the existing item object stays in place and its Value receives the
				// new fields; for a branch, only the children are merged and the new item's own
				// value is dropped.
				if ( item.numItems == 0 ){
					existingItemNode.Value._val.copyFieldsFrom( item._val );
				}
				// The new item's children are moved, not copied: matched ones are removed from its
				// list, and the rest are appended to the existing item's list.
				mergeItems( item._items, existingItemNode.Value );
			}
			
			return existingItemNode.Value;
		}

		/*------------------------------------------------------------------------------*/
		private void mergeItems( LinkedList<TreeItem> newChildItems, TreeItem existingItem ){
			// first merge any grandchildren
			LinkedListNode<TreeItem> childInExistingItems = existingItem._items.Last;
			while( childInExistingItems != null ){

				// Every new child whose id matches this existing child is merged into it and
				// dropped, so several same-id new children all fold into one existing item.
				LinkedListNode<TreeItem> matchingChildInNewItems = newChildItems.Last;
				while( matchingChildInNewItems != null ){
					// Matched children keep their existing values, and the recursion only merges
					// their descendants.
					if ( matchingChildInNewItems.Value.IdEquals( childInExistingItems.Value._id) ){

						// got one. merge and remove from list of items to merge
						mergeItems( matchingChildInNewItems.Value._items, childInExistingItems.Value );
						
						// Steps back before removing, so the backward walk keeps a valid node.
						LinkedListNode<TreeItem> previous = matchingChildInNewItems.Previous;
						newChildItems.Remove( matchingChildInNewItems );
						matchingChildInNewItems = previous;
					}else{
						matchingChildInNewItems = matchingChildInNewItems.Previous;
					}
				}
				
				childInExistingItems = childInExistingItems.Previous;
			}
			
			// add the remaining new items (with children) as they are new
			foreach( TreeItem child in newChildItems ){
				child.parent = existingItem;//put it in its new home
				existingItem._items.AddLast(child);
			}
		}

		/*------------------------------------------------------------------------------*/
		public void clearAllItems(){
			// Detached children keep their parent references.
			_items.Clear();
		}

		/*------------------------------------------------------------------------------*/
		public void overlayItem( TreeItem item ){
			
			// Nothing happens unless the ids match by hash, so the two items being overlaid must
			// share an id.
			if ( !item.IdEquals(_id) )
				return; //no match
			
			// An empty value string leaves this item's value untouched; otherwise it is copied
			// with the force flag set.
			if ( !string.IsNullOrEmpty(item.Value.String) ){
				_val.copyFieldsFrom( item.Value, true );// the param for force
			}
			
			// Only non-default rules are carried over, so an overlay never sets a rule back to W.
			if ( item.saveRule != WRITE_IF_CHANGED ){
				saveRule = item.saveRule;
			}
			
			foreach( TreeItem childItem in item._items ){
				
				// Matched by id among direct children: a missing child is deep-cloned as dirty so
				// the next save writes it, and a present one is overlaid recursively.
				LinkedListNode<TreeItem> existingItemNode = findChild( childItem._id );
				
				if ( existingItemNode == null ){
					TreeItem clone = childItem.getClone(true); // make it dirty
					addItem( clone );
					clone.Value.isDirty = true; //mark as dirty or it doesn't save to disk
				} else {
					existingItemNode.Value.overlayItem( childItem );
				}
			}
		}

		/*------------------------------------------------------------------------------*/
		public TreeItem getClone(){
			return getClone(false);
		}
		public TreeItem getClone(bool doMakeDirty){
			// The type is passed by name and resolved again through FindType; the clone points at
			// the same parent without being added to its list, and its use count and level start
			// at 0.
			TreeItem clone = createTreeItem( _id, GetType().ToString(), doBubbleSort, parent );
			clone.saveRule = saveRule;
			clone.isAttribute = isAttribute;
			clone.Value.copyFieldsFrom( Value );

			if ( doMakeDirty ){
				clone.Value.isDirty = true;
			}

			foreach( TreeItem childItem in _items ){
				// Child clones are attached with addItem, which resets their parent to this clone.
				clone.addItem( childItem.getClone(doMakeDirty) );
			}
			
			return clone;
		}

		/*------------------------------------------------------------------------------*/
		public void listItems(){
			listItems("");
		}
		public void listItems( int depth ){
			listItems("",depth);
		}
		public void listItems( string tab, int depth ){
			
			Debug.Log( tab + "id: \"" + _id + "\", value: " + Value.String + ", type: " + GetType().ToString() + ", useCount: " + useCount + ", levelAccumulator: " + levelAccumulator );
			
			// A depth of 0 logs only this item, and each level down lowers it by one.
			if ( depth > 0 ){
				depth--;			
				foreach( TreeItem child in items ){
					child.listItems( tab + "|\t\t", depth );
				}
			}
		}
		public void listItems( string tab ){
			
			Debug.Log( tab + "id: \"" + _id + "\", value: " + Value.String + ", type: " + GetType().ToString() + ", useCount: " + useCount + ", levelAccumulator: " + levelAccumulator );
			
			foreach( TreeItem child in _items ){
				// This overload has no depth limit and logs the whole subtree.
				child.listItems( tab + "|\t\t" );
			}
		}

		/*------------------------------------------------------------------------------*/
		public string getPath(){
			return getPath("");
		}

		public string getPath( string path ){
			return getPath(path,false);
		}
		
		/// <summary>
		/// The root adds nothing itself: for root R with child A and grandchild B, B.getPath()
		/// yields ".A.B" and getPath("", true) yields "A.B".
		/// </summary>
		public string getPath( string path, bool excludeRoot ){
			if ( parent == null ){//there is no path
				return path;
			}
			
			path = _id + path;
			// At a child of the root, excludeRoot stops here, which drops the leading dot that the
			// root call would add.
			if ( parent.parent == null ){ // this is the (unwanted) root, so don't return its id
				if ( excludeRoot ){
					return path;
				}
			}
			
			return parent.getPath( "."+path, excludeRoot );
		}

		/*------------------------------------------------------------------------------*/
		public string getSerial(){
			// Children are written in parentheses after the id, separated by commas; a with
			// children b and c, where c has child d, gives "a(b,c(d))".
			StringBuilder sb = new StringBuilder();
			sb.Append( _id );
			if ( numItems > 0 ){
				sb.Append("(");
				int count = 0;
				foreach( TreeItem child in _items ){
					// The comma is skipped after the last child, so no trailing separator appears.
					sb.Append( child.getSerial() + (count<numItems-1 ? "," : "") );
					count++;
				}
				sb.Append(")");
			}

			return sb.ToString();
		}

		/*------------------------------------------------------------------------------*/
		public void Update(){

			// Runs only the list held by this item, which addUpdateMethod fills on the root.
			if ( updateMethods == null ){
				return;
			}

			foreach( UpdatePair up in updateMethods.ToArray() ){ // a copy, so an update method may add or remove update methods
				// Invoked with no arguments, so registered methods must take no parameters;
				// reflection wraps an exception thrown inside one, and it stops the remaining
				// calls of this Update.
				up.methodToCall.Invoke( up.itemToUpdate, new object[]{} );
			}
		}

		/*------------------------------------------------------------------------------*/
		TreeItem findRootParent(){
			TreeItem root = this;
			while( root.parent != null ){
				root = root.parent;
			}
			return root;
		}

		/*------------------------------------------------------------------------------*/
		public XmlDocument createSaveXML( string saveName ){
			return createSaveXML(saveName,false);
		}
		public XmlDocument createSaveXML( string saveName, bool doAddXMLDeclaration ){
			// Attribute items become XML attributes, not elements, so one cannot be the document
			// root.
			if ( isAttribute ){
				Debug.LogError( "Cannot save XML using this TreeItem as a root because it is marked as an attribute" );
				return null;
			}

			XmlDocument doc = new XmlDocument();

			// add a declaration to the doc? probably not for version data
			if ( doAddXMLDeclaration ){
				XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
				doc.AppendChild(xmldecl);
			}

			// set up base override
			XmlElement root = doc.CreateElement(saveName);
			// The overlay element records this item's path without the root segment, such as
			// "A.B", with the overlay type override.
			XmlElement overlay = doc.CreateElement( ("overlay") );
			overlay.SetAttribute("overlayType", "override" );
			overlay.SetAttribute("path", getPath( "", true ) );
			root.AppendChild( overlay );

			// Must run before getItemXMLData, which only reads the doSave flags this pass sets.
			setDoSave();
			
			XmlElement xmlItemData = getItemXMLData(doc);
			// When nothing in the subtree is dirty or forced, the document holds only the overlay
			// element.
			if ( doSave && xmlItemData != null ){
				root.AppendChild( xmlItemData );
			}

			doc.AppendChild(root);

			return doc;
		}

		/*------------------------------------------------------------------------------*/
		// recursively write the tree xml
		public virtual XmlElement getItemXMLData( XmlDocument doc ){

			// Items that setDoSave did not flag are left out, along with all their descendants.
			if ( !doSave ){
				return null;
			}

			// The id becomes the element name, so it must be a valid XML name or CreateElement
			// throws.
			XmlElement thisData = doc.CreateElement( _id) ;

			// A SKIP item still yields an element when setDoSave flagged it through a child, but
			// that element carries no value, rule or attribute data.
			if ( saveRule != SKIP ){

				if ( Value.isDirty || saveRule == FORCE ){
					thisData.SetAttribute("value", Value.String);
				}
				
				// Only a non-default rule is written as the save attribute.
				if ( saveRule != WRITE_IF_CHANGED ){
					thisData.SetAttribute("save", ""+saveRule );
				}

				
				// save as attributes
				foreach( TreeItem child in items ){
					if ( child.isAttribute ){
						// An attribute child is written when it or this item is dirty or this item
						// is forced, whatever the child's own save rule is.
						if ( Value.isDirty || child.Value.isDirty || saveRule == FORCE ){
							thisData.SetAttribute( child._id,  child.Value.String );
						}
					}
				}
			}
							
			// save as children
			foreach( TreeItem child in items ){
				// Attribute children were handled above and never become elements.
				if ( child.isAttribute ){
					continue;
				}
				XmlElement childData = child.getItemXMLData(doc);
				if ( childData != null ){
					thisData.AppendChild( childData );
				}
			}

			return thisData;
		}

		/*------------------------------------------------------------------------------*/
		protected virtual bool setDoSave(){

			// Reset at each visit; under a HALT item the children are not visited and keep their
			// old flags, but getItemXMLData never reaches them either.
			doSave = false;

			if ( saveRule == HALT ){
				return doSave;
			}

			// && binds first, so FORCE always saves, and any other rule except SKIP saves when the
			// value is dirty.
			if ( saveRule == FORCE || saveRule != SKIP && Value.isDirty ){
				doSave = true;
			}
			
			// save as children
			foreach( TreeItem child in items ){
				// Every child is visited without early exit, so all flags refresh; one saving
				// descendant keeps this item's element, so a clean W parent of a dirty child is
				// written without a value attribute.
				if ( child.setDoSave() ){
					doSave = true;
				}
			}

			return doSave;
		}



		/*------------------------------------------------------------------------------*/
		public virtual void receiveEvent( TreeItem eventTreeItem ){
			// basic TreeItems take no action upon receiving events
		}

		/*------------------------------------------------------------------------------*/
		public void dispatchEvent( string eventPath ){

			// add events to path
			eventPath = "events." + eventPath;
			
			// splice off event name
			string[] path = eventPath.Split('.');
			// Input "menu.open" becomes the container path "events.menu" and the event id "open";
			// an input without a dot gives "events" and the whole input.
			eventPath = eventPath.Substring( 0, eventPath.LastIndexOf('.') );
			string eventTreeItemId = path[path.Length-1];
			
			
			// The container path is resolved through the FacadeManager instance, not through this
			// item's own tree.
			TreeItem targetTreeItem = FacadeManager.Instance.getItem( eventPath );
			if ( targetTreeItem == null ){
				Debug.LogWarning( "target \"" + eventPath + "\" not found" );
				return;
			}
			
			foreach( TreeItem event_item in targetTreeItem.items ){
				// Every child matching the event id is dispatched, so several same-id events each
				// fire.
				if ( event_item.IdEquals(eventTreeItemId) ){	
					dispatchEvent(event_item);
				}
			}
		}

		/*------------------------------------------------------------------------------*/
		void reportToHook( TreeItem treeItemEvent ){

			TreeItem targetTreeItem = null;
			string originTreeItemId = "";
			string targetId = "";
			string valueString = "";
			string eventString = "";
			
			// The target string stays empty when the event has no target child.
			targetTreeItem = treeItemEvent.getItem("target");
			originTreeItemId = getId();
			if ( targetTreeItem != null ){
				targetId = targetTreeItem.Value.String;
			}
			eventString = treeItemEvent.getId();
			// The event item must have an "event" child; without one this line throws before the
			// hook is called.
			valueString = treeItemEvent.getItem("event").Value.String;
			
			
			if ( eventHookCallback != null ){
				eventHookCallback( originTreeItemId, targetId, eventString, valueString );
			}
		}

		/*------------------------------------------------------------------------------*/
		void logToAnalyticsTracker( TreeItem treeItemEvent ){
		}

		/*------------------------------------------------------------------------------*/
		public void dispatchEvent( TreeItem treeItemEvent ){
			
			TreeItem targetTreeItem = treeItemEvent.getItem("target");

			// The hook hears about the event before the target is checked, so events without a
			// target are still reported.
			reportToHook(treeItemEvent);

			logToAnalyticsTracker( treeItemEvent );

			if ( targetTreeItem == null ){
				Debug.LogError( "event " + treeItemEvent.getId() + " has no target" );
				return;
			}

			// A GameItem target takes precedence, and a TreeItem target is tried only when the
			// target value yields no GameItem.
			GameItem targetGameItem = targetTreeItem.Value.GameItem;

			if ( targetGameItem == null ){

				TreeItem targetTreeItemObject = targetTreeItem.Value.TreeItem;

				if ( targetTreeItemObject == null ){
					Debug.LogError( "event " + treeItemEvent.getId() + " target \"" + targetTreeItem.Value.String + "\" not found" );
					return;
				}

				// are we intended to call a method?
				TreeItem methodParam = treeItemEvent.getItem("method");
				// With a method child, the first collected method whose name equals its value is
				// invoked with the event item; if no name matches, nothing happens and
				// receiveEvent is not called.
				if ( methodParam != null ){

					foreach( MethodInfo method in targetTreeItemObject.Value.Methods ){
						if ( method.Name == methodParam.Value.String ){

							method.Invoke( targetTreeItemObject, new object[] {treeItemEvent} );
							break;
						}
					}
				} else {
					// Without a method child, the target handles the event through receiveEvent,
					// which does nothing unless a subclass overrides it.
					targetTreeItemObject.receiveEvent(treeItemEvent);
				}
			} else {
				targetGameItem.receiveEvent(treeItemEvent);
			}
		}
	}
}
