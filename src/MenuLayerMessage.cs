using System.Collections.Generic;
using UnityEngine;
using Jet.Menus;
using Jet.SVG;

/// <summary>
/// The narrator's and the tutorial's speech bubbles, shown by MenuRoot over every page. Messages
/// are queued (by text) and shown one at a time, each in the bubble of its location: for its time
/// in seconds, or with a time of 0 or less until it is cleared; a tap on the bubble dismisses it
/// at once. GetMessageQueueCount counts the one showing too, so 0 means all have been read.
/// </summary>
public class MenuLayerMessage : MenuLayer
{
	public enum Location
	{
		eNarrator,
		eObjective,
		eTutorialBottom,
		eTutorialLeft,
		eTutorialRight,
	}

	/// <summary>
	/// How long a story message (ParseAndQueueMessage) stays up.
	/// </summary>
	private const float c_StoryMessageTime = 6f;

	private class Message
	{
		public string m_Text;
		public Location m_Location;
		public float m_Time;
	}

	private static List<Message> s_Messages = new List<Message>();

	/// <summary>
	/// The bubble of each location ("Narrator_NULL"...) and its text ("Narrator_Text"...).
	/// </summary>
	private SVGEntity[] m_Bubbles = new SVGEntity[5];
	private SVGText[] m_Texts = new SVGText[5];

	private Message m_Showing = null;
	private float m_TimeLeft;

	public static void QueueMessage(string text, Location location, float time = -1f)
	{
		Message message = new Message();
		message.m_Text = text != null ? text : string.Empty;
		message.m_Location = location;
		message.m_Time = time;
		s_Messages.Add(message);
	}

	/// <summary>
	/// A story line: a phrase tag of the dictionary (or plain text), told by the narrator.
	/// </summary>
	public static void ParseAndQueueMessage(string message)
	{
		QueueMessage(GetPhrase(message.Trim()), Location.eNarrator, c_StoryMessageTime);
	}

	public static int GetMessageQueueCount()
	{
		return s_Messages.Count;
	}

	public static void ClearAllMessages()
	{
		s_Messages.Clear();
	}

	/// <summary>
	/// The phrase of the default dictionary, or the tag itself when there is none.
	/// </summary>
	public static string GetPhrase(string tag)
	{
		string phrase = DictionaryManager.GetPhraseFromDefultDictionary(tag);
		return phrase != null ? phrase : tag;
	}

	/// <summary>
	/// A new message layer (a new game) starts with no messages.
	/// </summary>
	public override bool Instance()
	{
		bool result = base.Instance();

		ClearAllMessages();

		for (int i = 0; i < m_Bubbles.Length; i++)
		{
			string name = ((Location)i).ToString().Substring(1);
			m_Bubbles[i] = GetSVGResource().Find(name + "_NULL");
			m_Texts[i] = GetSVGResource().FindText(name + "_Text");
		}
		ShowBubble(null);

		return result;
	}

	public override void Process()
	{
		base.Process();

		Message current = s_Messages.Count > 0 ? s_Messages[0] : null;
		if (current != m_Showing)
		{
			ShowBubble(current);
		}
		if (current == null)
		{
			return;
		}

		bool dismiss = false;
		if (current.m_Time > 0f)
		{
			m_TimeLeft -= Time.deltaTime;
			dismiss = m_TimeLeft <= 0f;
		}

		SVGEntity bubble = m_Bubbles[(int)current.m_Location];
		if (MenuControllers.GetTouchData(0).releaseThisFrame && bubble != null && bubble.IsVisible() && bubble.HitTest(GetSVGPos(0)))
		{
			dismiss = true;
		}

		if (dismiss)
		{
			s_Messages.Remove(current);
		}
	}

	private void ShowBubble(Message message)
	{
		m_Showing = message;
		for (int i = 0; i < m_Bubbles.Length; i++)
		{
			if (m_Bubbles[i] != null)
			{
				m_Bubbles[i].SetVisible(message != null && (int)message.m_Location == i);
			}
		}

		if (message != null)
		{
			m_TimeLeft = message.m_Time;
			SVGText text = m_Texts[(int)message.m_Location];
			if (text != null)
			{
				text.SetText(message.m_Text);
			}
		}
	}
}
