// Stand-in for the UniWebView plugin's message from a page (a uniwebview:// URL). No page runs here, so none is sent.
public struct UniWebViewMessage
{
	public string rawMessage;
}
