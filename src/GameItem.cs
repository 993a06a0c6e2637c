/*
 * A MonoBehaviour base that links a scene object to a TreeItem through init and takes events
 * through an overridable no-op, plus two static lookups: a recursive name search under a parent
 * and a fetch of a registered item through the scene facade.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TorroNor {
	public class GameItem : MonoBehaviour {
		public TreeItem treeItemReference;
		
		public virtual void init( TreeItem treeItemReference ) {
			this.treeItemReference = treeItemReference;
		}
		
		public virtual void receiveEvent( TreeItem eventTreeItem ) {}
		 
		/// <summary>
		/// Searches depth-first: each child is added before its own matches, and the parent itself
		/// is never checked. Matching is a case-sensitive substring test, so an empty search string
		/// returns every descendant.
		/// </summary>
		public static List<GameObject> findAllChildrenWhosNameIncludes( GameObject parentToSearch, string stringToSearch ) {
	 
			List<GameObject> foundList = new List<GameObject>();
			for( int child_index = 0; child_index < parentToSearch.transform.childCount; child_index++ ) {
				GameObject childGameObject = parentToSearch.transform.GetChild( child_index ).gameObject;
	
				if( childGameObject.name.IndexOf( stringToSearch ) != -1 ) {
					foundList.Add( childGameObject );
	            }
				
				List<GameObject> childResults = findAllChildrenWhosNameIncludes( childGameObject, stringToSearch );
				
				if( childResults.Count != 0 ) {
					foundList.AddRange( childResults );
				}
			}
			
			return foundList;
	 
		}
		
		public static GameItem RetrieveInstance( string name ) {
			GameItemReference tempItemRef = Facades<GameSceneFacade>.Instance.getGameItemReference( name );
			
			if( tempItemRef == null ) {
				Debug.LogError( "Could not find " + name );
				return null;
			}
			
			// An empty reference only logs a warning, and null is still returned.
			if( tempItemRef.Value.GameItem == null ) {
				Debug.LogWarning( "Game Item Reference " + name + " is a null reference" );
			}
			
			return tempItemRef.Value.GameItem;
		}
		
	}
}
