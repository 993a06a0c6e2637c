/*
 * Modes for overlaying XML data; quit writes the tree with Override.
 */
namespace TorroNor
{
	public enum XmlOverlayType
	{
		None     = 0x0,
		Merge    = 0x1,
		Add      = 0x2,
		Override = 0x3,
	}
}
