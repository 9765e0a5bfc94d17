/*
 * Teaches speeding up. On its first frame it reveals the context speed-up option, then waits for
 * the speed-up menu event. Each time that event arrives, it reveals the premium HUD and waits for
 * the message queue to empty. With XP level at least 3 and rewarded ads available, it shows the ad
 * message and finishes. Otherwise it shows a no-ads message once, remembered across saves, and
 * goes back to waiting. The quest is claimed once the final message clears.
 */
using UnityEngine;
using Jet;
using Newtonsoft.Json.Linq;

public class QuestTypeTutorialSpeedUp : QuestTypeTutorial
{
	private enum Phase
	{
		eStartup,
		eWaitForMenu,
		eShowMessage,
		eDone,
	}

	private Phase m_Phase;
	private MenuLayerSpeedUpPopup m_Popup;
	private bool m_HasSeenBasicMessage;

	// Public methods

	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);
		EventManager.Instance().RegisterForEvent(OnMenu, "openspd");
	}

	public override void Process()
	{
		base.Process();

		if (m_Popup == null)
		{
			m_Popup = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerSpeedUpPopup") as MenuLayerSpeedUpPopup;
		}

		switch (m_Phase)
		{
		case Phase.eStartup:
			{
				QuestManager.Instance().SetElementVisibility(UIElement.eContext_SpeedUp, true);
				m_Phase = Phase.eWaitForMenu;
			}
			break;

		case Phase.eWaitForMenu:
			{
				// Wait from a callback
			}
			break;

		case Phase.eShowMessage:
			{
				QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Premium, true);

				if (MenuLayerMessage.GetMessageQueueCount() < 1)
				{
					// Both conditions are checked on every menu opening, so a player who first
					// lacks ads can still finish on a later one.
					if (Singleton<Economy>.Instance().XpLevelTruncated >= 3 && Singleton<AdvertisingManager>.Instance().AreRewardedAdvertsAvailable())
					{
						MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialIAPSpeedUp"), MenuLayerMessage.Location.eTutorialBottom);
						m_Phase = Phase.eDone;
					}
					else
					{
						if (m_HasSeenBasicMessage == false)
						{
							m_HasSeenBasicMessage = true;
							MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialIAPSpeedUp_NoAds"), MenuLayerMessage.Location.eTutorialBottom);
						}

						m_Phase = Phase.eWaitForMenu;
					}
				}
			}
			break;

		case Phase.eDone:
			{
				if (MenuLayerMessage.GetMessageQueueCount() < 1)
				{
					m_State = QuestState.Claimed;
				}
			}
			break;
		}
	}

	// Serialization

	public override void Serialize(ref JObject data)
	{
		base.Serialize(ref data);
		data["seen"] = m_HasSeenBasicMessage;
	}

	public override void DeSerialize(JToken data)
	{
		base.DeSerialize(data);

		JToken token = data["seen"];
		if (token != null)
		{
			m_HasSeenBasicMessage = (bool) token;
		}
	}

	// Callback methods

	private void OnMenu(object data)
	{
		// Ignored once the message step is running or done. An event before the first frame skips
		// the step that reveals the speed-up option.
		if (m_Phase < Phase.eShowMessage)
		{
			m_Phase = Phase.eShowMessage;
		}
	}
}
