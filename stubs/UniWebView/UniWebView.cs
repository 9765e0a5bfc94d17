// Stand-in for the UniWebView plugin's web view component. Nothing is shown (Show, HideToolBar and
// SetBackgroundColor do nothing): the view keeps the URL it was asked to load and, on the next frame,
// makes it the current URL and reports the load complete (success, no error).
using System;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
	public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
	public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);

	public event LoadCompleteDelegate OnLoadComplete;
	public event ReceivedMessageDelegate OnReceivedMessage;

	public string url = string.Empty;
	public UniWebViewEdgeInsets insets = new UniWebViewEdgeInsets(0, 0, 0, 0);

	string m_CurrentUrl = string.Empty;
	bool m_Loading = false;
	int m_LoadFrame = 0;

	public string currentUrl { get { return m_CurrentUrl; } }

	public void Load(string aUrl)
	{
		url = aUrl;
		m_Loading = true;
		m_LoadFrame = Time.frameCount;
	}

	public void Stop()
	{
		m_Loading = false;
	}

	public void Show(bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f, Action finishAction = null)
	{
		if (finishAction != null)
			finishAction();
	}

	public void HideToolBar(bool animate)
	{
	}

	public void SetBackgroundColor(Color color)
	{
	}

	void Update()
	{
		if (m_Loading && Time.frameCount > m_LoadFrame)
		{
			m_Loading = false;
			m_CurrentUrl = url;
			if (OnLoadComplete != null)
				OnLoadComplete(this, true, null);
		}
	}
}
