// Stand-in for the UniWebView plugin's transition edge: where the web view slides in from when shown.
public enum UniWebViewTransitionEdge
{
	None = 0,
	Top,
	Left,
	Bottom,
	Right
}
