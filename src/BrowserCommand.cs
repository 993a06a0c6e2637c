/*
 * Declares a TreeItem subclass that adds no members.
 */
namespace TorroNor {
	public class BrowserCommand : TreeItem{
		public BrowserCommand() {
		}
	}
}
