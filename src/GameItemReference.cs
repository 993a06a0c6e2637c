using UnityEngine;

namespace TorroNor{
public class GameItemReference : TreeItem {
	public GameItemReference (){}
	
	public override void init ()
	{
		// Deliberately empty. Don't execute run funtion of gameitem
	}
	
	public override void receiveEvent (TreeItem eventTreeItem)
	{
		if(this.Value.GameItem != null){
			this.Value.GameItem.receiveEvent(eventTreeItem);
		}
	}
}
}
