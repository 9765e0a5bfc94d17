using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's side of Facebook (login, share, invites, gifts and the inbox of gift messages). Here
/// there is no Facebook session: the player is never logged in and the inbox stays empty.
/// </summary>
public class FacebookManager
{
	private static FacebookManager s_Instance = null;

	private List<FacebookMessage> m_Messages = new List<FacebookMessage>();

	private FacebookManager()
	{
	}

	public static FacebookManager Instance()
	{
		if (s_Instance == null)
		{
			s_Instance = new FacebookManager();
		}
		return s_Instance;
	}

	public bool IsLoggedIn()
	{
		return false;
	}

	public string GetUsername()
	{
		return string.Empty;
	}

	public void Login()
	{
		Debug.Log("FacebookManager: login not available");
	}

	public void Logout()
	{
	}

	public void Share()
	{
		Debug.Log("FacebookManager: share needs a login");
	}

	public void Invite()
	{
		Debug.Log("FacebookManager: invite needs a login");
	}

	public void Request()
	{
		Debug.Log("FacebookManager: request needs a login");
	}

	/// <summary>
	/// Sends a gift to a friend, or lets the player pick friends when no id is given.
	/// </summary>
	public void Gift(string toID = null)
	{
		Debug.Log("FacebookManager: gift needs a login");
	}

	/// <summary>
	/// "fbfetch" starts the inbox's loading spinner and "fbreciv" hands over the messages; without a
	/// session the (empty) list is delivered at once.
	/// </summary>
	public void FetchMessages(bool fromLogin = true)
	{
		EventManager.Instance().TriggerEvent("fbfetch");
		EventManager.Instance().TriggerEvent("fbreciv", m_Messages);
	}

	public List<FacebookMessage> GetMessagesForCurrentUser()
	{
		return new List<FacebookMessage>(m_Messages);
	}
}
