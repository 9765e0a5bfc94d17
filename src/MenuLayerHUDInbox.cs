/*
 * Shows the current user's social inbox in a scrolling list and runs the social login, gift,
 * request and invite buttons. Instance caches the scene elements and subscribes OnFetchingMessages
 * and OnRetrievedMessages to the "fbfetch" and "fbreciv" events. Those handlers show the spinner
 * and then load the message list into the scroll panel. EnterPage either starts a fetch or, when
 * the user is not logged in, fills the list at once. Process updates the button states each frame
 * and acts on the pending menu event, and the static message list is shared with other code
 * through GetMessages.
 */
using Jet.Menus;
using Jet.SVG;
using System.Collections.Generic;

public class MenuLayerHUDInbox : MenuLayerYZMenu
{
	private enum AnimPlayer
	{
		eSpinner
	}

	private enum MenuAction
	{
		eExit = 1201,
		eFBLogin = 1210,
		eFBGift,
		eFBRequest,
		eFBInvite,
		eClaim1 = 1220,
		eClaim2,
		eClaim3,
		eClaim4,
		eClaim5
	}

	private SVGEntity m_FBLogin;

	private SVGEntity m_FBGit;

	private SVGEntity m_FBRequest;

	private SVGEntity m_FBInvite;

	private SVGEntity m_NoMessages;

	private SVGEntity m_NotLoggedIn;

	private MenuScrollPanel m_ScrollPanel;

	private SVGEntity m_LoadingSpinner;

	/// <summary>
	/// Login state seen at entry, compared each frame in Process to detect a login that finishes
	/// while the page is open.
	/// </summary>
	private bool m_LoggedIn;

	private SVGText m_LogInText;

	/// <summary>
	/// Static and replaced as a whole by OnRetrievedMessages; its count becomes the scroll panel's
	/// virtual size, so card indices map into it.
	/// </summary>
	private static List<FacebookMessage> m_Messages = new List<FacebookMessage>();

	private List<MenuOptionInboxCard> m_InboxCards = new List<MenuOptionInboxCard>();

	public override bool Instance()
	{
		bool result = base.Instance();
		GetSVGResource().Find("ScrollArea").SetClipBox(true, true);
		m_FBLogin = GetSVGResource().Find("FB_Login");
		m_FBGit = GetSVGResource().Find("FB_Gift");
		m_FBRequest = GetSVGResource().Find("FB_Request");
		m_FBInvite = GetSVGResource().Find("FB_Invite");
		m_ScrollPanel = FindScrollPanel("Scroll_Null");
		m_InboxCards = m_ScrollPanel.GetMenuOptions<MenuOptionInboxCard>();
		m_LoadingSpinner = GetSVGResource().Find("Loading_Spinner");
		m_NoMessages = GetSVGResource().Find("FBNoMessages");
		m_NotLoggedIn = GetSVGResource().Find("FBNotLoggedIn");
		m_LogInText = GetSVGResource().FindText("Log_In");
		m_LogInText.GetBounds(out var min, out var max);
		// Sizes the login text from its own bounds, with 35 and 60 passed as the size range.
		m_LogInText.SetAutoFontSize(max - min, 35f, 60f);
		EventManager.Instance().RegisterForEvent(OnFetchingMessages, "fbfetch");
		EventManager.Instance().RegisterForEvent(OnRetrievedMessages, "fbreciv");
		return result;
	}

	public override void EnterPage()
	{
		base.EnterPage();
		AudioManager.Instance().PlaySFX("SFX_MenuSwipe");
		// Empties the list before anything loads, so old cards are not shown while a fetch runs.
		m_ScrollPanel.SetVirtualSize(0);
		m_LoadingSpinner.SetVisible(visible: false);
		m_LoggedIn = FacebookManager.Instance().IsLoggedIn();
		if (m_LoggedIn)
		{
			FacebookManager.Instance().FetchMessages();
		}
		else
		{
			// Without a login nothing is fetched, so the list is filled straight from the
			// manager's current messages, which also hides the spinner.
			OnRetrievedMessages(null);
		}
	}

	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		if (!base.ExitPage(action))
		{
			return false;
		}
		return true;
	}

	public override void Process()
	{
		base.Process();
		if (!HasFocus())
		{
			return;
		}
		m_FBLogin.SetVisible(!FacebookManager.Instance().IsLoggedIn());
		m_FBGit.SetOpacity((!FacebookManager.Instance().IsLoggedIn()) ? 0.5f : 1f);
		m_FBRequest.SetOpacity((!FacebookManager.Instance().IsLoggedIn()) ? 0.5f : 1f);
		m_FBInvite.SetOpacity((!FacebookManager.Instance().IsLoggedIn()) ? 0.5f : 1f);
		// Fetches once when a login completes during the page; updating m_LoggedIn stops this from
		// running again next frame.
		if (!m_LoggedIn && FacebookManager.Instance().IsLoggedIn())
		{
			FacebookManager.Instance().FetchMessages(fromLogin: false);
			m_LoggedIn = FacebookManager.Instance().IsLoggedIn();
		}
		if (!GameConfig.FB_ENABLED)
		{
			m_FBLogin.SetVisible(visible: false);
			m_FBGit.SetVisible(visible: false);
			m_FBRequest.SetVisible(visible: false);
			m_FBInvite.SetVisible(visible: false);
		}
		if (m_Messages.Count > 0)
		{
			m_NoMessages.SetVisible(visible: false);
			m_NotLoggedIn.SetVisible(visible: false);
		}
		else
		{
			m_NoMessages.SetVisible(visible: true);
			m_NotLoggedIn.SetVisible(!FacebookManager.Instance().IsLoggedIn());
		}
		// Each handled event is reset to zero so it is not acted on again next frame; unmatched
		// events other than eExit are left untouched.
		int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
		if (menuEvent != 0)
		{
			switch ((MenuAction)menuEvent)
			{
			default:
				// eExit has no case label, so the exit event is matched here.
				if (menuEvent == (int)MenuAction.eExit)
				{
					Close();
					MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				}
				break;
			case MenuAction.eFBLogin:
				FacebookManager.Instance().Login();
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				break;
			case MenuAction.eFBGift:
				if (FacebookManager.Instance().IsLoggedIn())
				{
					FacebookManager.Instance().Gift();
				}
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				break;
			case MenuAction.eFBRequest:
				if (FacebookManager.Instance().IsLoggedIn())
				{
					FacebookManager.Instance().Request();
				}
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				break;
			case MenuAction.eFBInvite:
				if (FacebookManager.Instance().IsLoggedIn())
				{
					FacebookManager.Instance().Invite();
				}
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				break;
			case MenuAction.eClaim1:
			case MenuAction.eClaim2:
			case MenuAction.eClaim3:
			case MenuAction.eClaim4:
			case MenuAction.eClaim5:
			{
				// Card slot taken from the event, e.g. 1222 - 1220 = 2; the scroll panel maps that
				// slot to the message index it currently shows.
				int card = menuEvent - (int)MenuAction.eClaim1;
				int virtualIndex = m_ScrollPanel.GetVirtualIndex(card);
				FacebookMessage facebookMessage = m_Messages[virtualIndex];
				bool hasMessageData = facebookMessage.HasMessageData();
				// Both ClaimGift and SendGift are called, and the message leaves the list if
				// either reports true or it carries no data.
				bool claimed = facebookMessage.ClaimGift();
				bool sent = facebookMessage.SendGift();
				if (claimed || sent || !hasMessageData)
				{
					m_Messages.RemoveAt(virtualIndex);
				}
				// Reloads the list from the manager and resizes the panel, then signals "fbremv".
				OnRetrievedMessages(null);
				EventManager.Instance().TriggerEvent("fbremv");
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				break;
			}
			}
		}
	}

	public void Close()
	{
		MenuRoot.Instance().StartMenu("HUD", bHistory: false);
	}

	public void OnFetchingMessages(object data)
	{
		m_LoadingSpinner.SetVisible(visible: true);
		GetSubAnimationPlayer(0).PlaySequence("Loading_Loop", -1);
	}

	public void OnRetrievedMessages(object data)
	{
		m_Messages = FacebookManager.Instance().GetMessagesForCurrentUser();
		m_ScrollPanel.SetVirtualSize(m_Messages.Count);
		m_ScrollPanel.RefreshItems();
		m_LoadingSpinner.SetVisible(visible: false);
		GetSubAnimationPlayer(0).StopLooping();
	}

	public static List<FacebookMessage> GetMessages()
	{
		return m_Messages;
	}
}
