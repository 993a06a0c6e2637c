/*
 * Called with a hyperlink string on enter, activation and leave.
 */
namespace TorroNor
{
	public interface IHyperlinkCallback
	{
		void onHyperlinkEnter( string hyperlink );

		void onHyperLinkActivated( string hyperlink );

		void onHyperlinkLeave( string hyperlink );

	}
}
