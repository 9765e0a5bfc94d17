/*
 * Guides the player to the tasks menu and exposes a static flag, read through ShouldPulseOnHUD,
 * while the quest waits. The flag is cleared at the start of each Process call and set again only
 * in the startup and waiting phases. Once the tasks menu is current and not changing, a message is
 * queued when the queue is empty, and the quest is claimed after it clears.
 */
using Newtonsoft.Json.Linq;

public class QuestTypeTutorialTaskMenu : QuestTypeTutorial
{
	private enum Phase
	{
		eStartup,
		eWaitForMenu,
		eShowMessage,
		eDone,
	}

	private Phase m_Phase;
	private static bool s_ShouldPulse;

	// Public methods

	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);
	}

	public static bool ShouldPulseOnHUD()
	{
		return s_ShouldPulse;
	}

	public override void Process()
	{
		base.Process();

		// Clearing first means the flag drops on the first frame after the waiting phase ends.
		s_ShouldPulse = false;

		switch (m_Phase)
		{
		case Phase.eStartup:
			{
				s_ShouldPulse = true;
				m_Phase = Phase.eWaitForMenu;
			}
			break;

		case Phase.eWaitForMenu:
			{
				s_ShouldPulse = true;
				if (MenuRoot.Instance().IsChangingMenu() == false && MenuRoot.Instance().GetCurrentMenuName() == "Tasks")
				{
					m_Phase = Phase.eShowMessage;
				}
			}
			break;

		case Phase.eShowMessage:
			{
				if (MenuLayerMessage.GetMessageQueueCount() < 1)
				{
					MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialTaskMenu"), MenuLayerMessage.Location.eTutorialBottom);
					m_Phase = Phase.eDone;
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
	}

	public override void DeSerialize(JToken data)
	{
		base.DeSerialize(data);
	}
}
