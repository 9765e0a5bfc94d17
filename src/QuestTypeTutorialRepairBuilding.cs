/*
 * Teaches repairing a damaged building. A selection event leaves the waiting phase when the
 * selected building offers repair and no upgrade menu is opening, and returns to the HUD. Each
 * frame the quest then shows an intro message, spotlights the context menu's repair button once
 * that menu is fully open, and waits until the building is being repaired or the repair menu is
 * current. It then shows a message containing the broken-building damage threshold and claims.
 * Losing the selection midway resets it to waiting.
 */
using UnityEngine;

public class QuestTypeTutorialRepairBuilding : QuestType
{
	private enum Phase
	{
		eWaitForMenu,
		eFocusOnBuilding,
		eHighlightRepair,
		eWaitForReapir,
		eDone,
	}

	private Phase m_Phase;
	private MenuLayerHUDContext m_ContextMenu;
	private Building m_SelectedBuilding;

	// Public methods

	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);
		// In normal play this callback is what moves the quest out of the waiting phase.
		EventManager.Instance().RegisterForEvent(OnSelectedBuilding, "SelectBuilding");
	}

	public override void Process()
	{
		base.Process();

		if (m_ContextMenu == null)
		{
			m_ContextMenu = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerHUDContext") as MenuLayerHUDContext;
		}

		if (m_Phase > Phase.eWaitForMenu && m_Phase != Phase.eDone)
		{
			CameraController.GetInstance().SetMenusHasTouch();
		}

		switch (m_Phase)
		{
		case Phase.eWaitForMenu:
			{
				// Opening the repair menu directly skips the intro and highlight steps.
				if (MenuRoot.Instance().GetCurrentMenuName() == "Repair")
				{
					m_Phase = Phase.eWaitForReapir;
				}
			}
			break;

		// This phase lasts one frame: the message is queued once and the phase advances at once.
		case Phase.eFocusOnBuilding:
			{
				MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();

				MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialRepairBuilding1"), MenuLayerMessage.Location.eTutorialLeft);

				m_Phase = Phase.eHighlightRepair;
			}
			break;

		case Phase.eHighlightRepair:
			{
				if (MenuLayerMessage.GetMessageQueueCount() < 1)
				{
					// The building is read before the checks. If it no longer shows a repair
					// option, the phase still moves on even when no spotlight was shown.
					Building building = GameWorld.GetInstance().GetSelectedBuilding();
					Jet.SVG.SVGEntity repairButton = m_ContextMenu.FindContextButton("Repair");

					if (repairButton != null && m_ContextMenu.IsFullyOpen())
					{
						MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
						MenuLayer2DSpotlight.GetInstance().ShowTapIcon(true);
						MenuLayer2DSpotlight.GetInstance().ShowSpot2D(repairButton);

						m_Phase = Phase.eWaitForReapir;
					}
					else if (GameWorld.GetInstance().GetSelectedBuilding() == null)
					{
						ResetQuest();
					}

					if (building != null && building.ShouldShowRepairOption() == false)
					{
						m_Phase = Phase.eWaitForReapir;
					}
				}
			}
			break;

		case Phase.eWaitForReapir:
			{
				// && binds tighter than ||, so this is true when the tracked building is under
				// repair or, on its own, when the repair menu is current.
				bool shouldContinue = m_SelectedBuilding != null && m_SelectedBuilding.IsBeingRepaired() ||
					MenuRoot.Instance().GetCurrentMenuName() == "Repair";

				if (shouldContinue)
				{
					float percent = SettingsDatabase.Instance().GetFloatSetting("DamageBrokenBuildingThreshPercent");
					// The phrase is a format string whose first placeholder takes the threshold
					// setting.
					string text = string.Format(MenuLayerMessage.GetPhrase("TutorialRepairBuilding2"), percent);
					MenuLayerMessage.QueueMessage(text, MenuLayerMessage.Location.eTutorialBottom);
					MenuLayer2DSpotlight.GetInstance().HideSpot(false, true);
					m_Phase = Phase.eDone;
				}
				else if (GameWorld.GetInstance().GetSelectedBuilding() == null)
				{
					ResetQuest();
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
	
	/// <summary>
	/// Turns off the letterbox, spotlight and queued messages so a restart from the waiting phase
	/// begins with none of them showing.
	/// </summary>
	private void ResetQuest()
	{
		MenuLayer2DSpotlight.GetInstance().SetLetterBox(false);
		MenuLayer2DSpotlight.GetInstance().HideSpot(true, true);
		MenuLayerMessage.ClearAllMessages();
		m_Phase = Phase.eWaitForMenu;
	}

	// Callback methods

	private void OnSelectedBuilding(object data)
	{
		// The callback acts only while waiting, so later selections during the tutorial do not
		// restart it.
		if (m_Phase == Phase.eWaitForMenu)
		{
			m_SelectedBuilding = GameWorld.GetInstance().GetSelectedBuilding();
			bool openingUpgrade = MenuRoot.Instance().GetCurrentMenuName() == "Upgrade" ||
				MenuRoot.Instance().GetNextMenuName() == "Upgrade";

			if (m_SelectedBuilding != null && m_SelectedBuilding.ShouldShowRepairOption() && openingUpgrade == false)
			{
				m_Phase = Phase.eFocusOnBuilding;
				MenuRoot.Instance().StartMenu("HUD", false);
			}
		}
	}
}
