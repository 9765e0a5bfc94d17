// Stand-in for the UniWebView plugin's edge insets: the margins of the web view from the screen edges, in points
// (nothing is shown, so they are not kept).
public class UniWebViewEdgeInsets
{
	public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight)
	{
	}
}
