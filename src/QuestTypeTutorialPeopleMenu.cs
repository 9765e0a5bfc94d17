/*
 * Walks the player through the people tab of the camp status menu as a per-frame state machine.
 * Once that tab is open, it queues three tutorial messages in turn, each only after the message
 * queue has emptied. Along the way it moves a 2D spotlight from a portrait frame to the name edit
 * control. The quest is claimed one frame after the last message clears.
 */
using UnityEngine;

internal class QuestTypeTutorialPeopleMenu : QuestType
{
	private enum Phase
	{
		eWaitForMenu,
		eHighlightPortrait,
		eHighlightEditButton,
		eWaitForMessages,
		eDone
	}

	private const float m_DelayTime = 4f;

	private Phase m_Phase;
	private Jet.Menus.MenuLayer m_PeopleMenu;
	private Jet.SVG.SVGEntity m_PeopleMenuButton;
	private float m_Timer = m_DelayTime;

	public override void Process()
	{
		base.Process();

		// The layer is looked up again every frame until it is found; the highlight phases call
		// into it with no null check.
		if (m_PeopleMenu == null)
		{
			m_PeopleMenu = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerHUDCampStatus");
		}

		// Only the phases between opening the tab and finishing flag menus as having touch, and
		// they set the flag again on every frame.
		if (m_Phase != Phase.eWaitForMenu && m_Phase != Phase.eDone)
		{
			CameraController.GetInstance().SetMenusHasTouch();
		}

		switch (m_Phase)
		{
		case Phase.eWaitForMenu:
			{
				if (MenuRoot.Instance().GetCurrentMenuName() == "CampStatus" &&
				    MenuLayerHUDCampStatus.GetOpenedTab() == MenuLayerHUDCampStatus.Tab.ePeople)
				{
					MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialPeopleMenu1"), MenuLayerMessage.Location.eTutorialLeft);
					m_Phase = Phase.eHighlightPortrait;
				}
			}
			break;

		case Phase.eHighlightPortrait:
			{
				if (MenuLayerMessage.GetMessageQueueCount() < 1)
				{
					MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialPeopleMenu2"), MenuLayerMessage.Location.eTutorialLeft);
					m_PeopleMenuButton = m_PeopleMenu.GetSVGResource().Find("HUD_BuildItem_ThumbFrame");
					MenuLayer2DSpotlight.GetInstance().ShowSpot2D(m_PeopleMenuButton);
					m_Phase = Phase.eHighlightEditButton;
				}
			}
			break;

		case Phase.eHighlightEditButton:
			{
				// The spotlight target is read again every frame so the spot follows the portrait
				// frame if the menu moves.
				MenuLayer2DSpotlight.GetInstance().SetDesiredPosition(m_PeopleMenuButton.GetWorldPosition());

				if (MenuLayerMessage.GetMessageQueueCount() < 1)
				{
					MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialPeopleMenu3"), MenuLayerMessage.Location.eTutorialLeft);
					m_PeopleMenuButton = m_PeopleMenu.GetSVGResource().Find("EditName");
					// This spot is placed at a world position with a fixed size of 150 instead of
					// fitting an entity. The next phase keeps it tracking that control.
					MenuLayer2DSpotlight.GetInstance().ShowSpot2D(m_PeopleMenuButton.GetWorldPosition(), 150f);
					m_Phase = Phase.eWaitForMessages;
				}
			}
			break;

		case Phase.eWaitForMessages:
			{
				MenuLayer2DSpotlight.GetInstance().SetDesiredPosition(m_PeopleMenuButton.GetWorldPosition());
				if (MenuLayerMessage.GetMessageQueueCount() < 1)
				{
					MenuLayer2DSpotlight.GetInstance().HideSpot(false, true);
					m_Phase = Phase.eDone;
				}
			}
			break;

		case Phase.eDone:
			{
				m_State = QuestState.Claimed;
			}
			break;
		}
	}
}
