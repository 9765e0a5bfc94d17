/*
 * Shows a login web page in an inset overlay and closes it when the page reaches a success URL or
 * the user presses outside it. ShowC4MailLogonView builds a new web view from a prefab, insets it
 * by the border that Init computes, and loads the login URL. Update must run every frame. It
 * watches the current URL, handles presses outside the view, and swallows game input while the
 * view exists. RenderOnGUI draws a translucent grey backdrop over the whole screen while the view
 * is alive.
 */
using UnityEngine;
using System;
using Jet;
using Newtonsoft.Json;

public class WebViewManager :  Singleton<WebViewManager>
{
    public void Init(GameObject appRoot)
    {
        m_AppRoot = appRoot;

        // The border is 15% of the shorter screen side, capped at 50 pixels. For example,
        // 1920x1080 gives 162, which is clamped to 50, and 300x200 gives 30.
        m_Border = (int)(Mathf.Min(Screen.width, Screen.height) * 0.15f);

        if (m_Border > 50)
            m_Border = 50;
    }

    private WebViewManager()
    {
    }

    public void OpenC4MailRegister()
    {
        Application.OpenURL(C4_REGISTER_URL);
    }

    public void Update()
    {
        if (m_WebView != null)
        {
            Jet.Debug.Log("WV URL:" + m_WebView.currentUrl);

            // The success check runs before the press test, so the player is still marked logged
            // in on the frame the success URL appears.
            if (m_WebView.currentUrl.Contains(C4_SUCCESS_URL))
            {
                // we have success - we are logged in =)
                PlayerProfile.Instance().SetLoggedIntoC4Mail();
                DestroyWebView();
            }
            else if (Input.GetMouseButtonDown(0))
            {
                Vector2 coords = Input.mousePosition;

                // A press within the border margin, outside the inset web view, closes it without
                // logging in.
                if (coords.x < m_Border || coords.y < m_Border || coords.x > Screen.width - m_Border || coords.y > Screen.height - m_Border)
                {
                    DestroyWebView();
                }
            }

            if (CameraController.GetInstance() != null)
            {
                CameraController.GetInstance().SetMenusHasTouch();
            }
            
            // This still runs on the frame the view is destroyed, so that press does not reach the
            // game.
            InputManager.Instance().ConsumeInput();
        }
    }

    public void ShowC4MailLogonView()
    {
        DebugMenu.Instance().Close();
        
        // Any existing view is destroyed first, so repeated calls do not stack views.
        RecreateWebView();
        m_WebView.insets = new UniWebViewEdgeInsets(m_Border, m_Border, m_Border, m_Border);
        m_WebView.Stop();
        m_WebView.Load(WebViewManager.C4_LOGIN_URL);
        m_WebView.Show(true, UniWebViewTransitionEdge.None, 0.4f, null);
    }

    void RecreateWebView()
    {
        if (m_WebView != null)
        {
            GameObject.Destroy(m_WebView.gameObject);
            m_WebView = null;
        }

        GameObject go = Resources.Load("Prefabs/SceneSetup/WebView") as GameObject;

        if (go != null)
        {
            GameObject inst = (GameObject.Instantiate(go) as GameObject);

            m_WebView = inst.GetComponent<UniWebView>();
        }
        
        m_WebView.SetBackgroundColor(Color.grey);
        m_WebView.HideToolBar(true);
        m_WebView.OnReceivedMessage += OnReceivedWebViewMessage;
        m_WebView.OnLoadComplete += OnWebViewLoadComplete;
    }

    void OnReceivedWebViewMessage(UniWebView webView, UniWebViewMessage message)
    {
        UnityEngine.Debug.Log("OnReceivedWebViewMessage MSG:" + message.rawMessage);
    }

    void OnWebViewLoadComplete(UniWebView webView, bool success, string errorMessage)
    {
        UnityEngine.Debug.Log("OnWebViewLoadComplete MSG:" + errorMessage + " Success:" + success + " newurl:" + webView.url);
    }

    public void RenderOnGUI()
    {
        // okay, render background =)
        if (m_WebView != null)
        {
            if (m_BG == null)
            {
                Color clr = Color.grey;
                clr.a = 0.5f;

                // The small texture is filled once, cached, and stretched over the full screen on
                // every GUI pass.
                m_BG = new Texture2D(8, 8);

                for (int x = 0; x < m_BG.width; ++x)
                {
                    for (int y = 0; y < m_BG.height; ++y)
                    {
                        m_BG.SetPixel(x, y, clr);
                    }
                }

                m_BG.Apply();
            }

            GUI.DrawTexture(new Rect(Vector2.zero, new Vector2(Screen.width, Screen.height)), m_BG);
        }
    }

    void DestroyWebView()
    {
        if (m_WebView != null)
        {
            GameObject.Destroy(m_WebView.gameObject);
            m_WebView = null;
        }
    }

    public static string C4_LOGIN_URL;
    public static string C4_REGISTER_URL;
    public static string C4_SUCCESS_URL;

    private Texture2D m_BG = null;
    private GameObject m_AppRoot = null;
    private UniWebView m_WebView = null;

    /// <summary>
    /// This default applies only until Init recomputes it.
    /// </summary>
    private int m_Border = 10;
}
