/*
 * Nudges the player to build the building whose ID comes from the quest data. While the tech tree
 * reports it available to build, the item pulses in the build menu. With the menu closed, a pulse
 * animation replays on the build button every six seconds. The quest is claimed, and the item
 * pulse removed, once that building exists and is no longer in its building state.
 */
using UnityEngine;

public class QuestTypeTutorialPromptBuild : QuestType
{
	private const float m_PulseDelay = 6;

	private string m_BuildingId = string.Empty;
	private MenuLayerHUDBuildMenu m_BuildMenu;
	private Building m_Building;
	private float m_PulseTimer;
	private bool m_AddedMenuItemPulse;

	// Public methods

	public QuestTypeTutorialPromptBuild()
	{}

	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);

		m_BuildingId = m_Data.m_Data;
	}

	public override void Process()
	{
		base.Process();

		if (m_BuildMenu == null)
		{
			m_BuildMenu = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerHUDBuildMenu") as MenuLayerHUDBuildMenu;
		}

		if (m_Building == null)
		{
			m_Building = GameWorld.GetInstance().FindBuildingByID(m_BuildingId);
		}

		if (m_Building != null && m_Building.GetBuildState() != Building.BuildState.eBuilding)
		{
			m_BuildMenu.RemovePulsingMenuItem(m_BuildingId);
			m_State = QuestState.Claimed;
		}
		else if (TechTree.Instance().GetUpgradeAvailability(m_BuildingId) == TechTree.UpgradePotential.Availability.eAvailableToBuild)
		{	
			if (m_AddedMenuItemPulse == false)
			{
				m_BuildMenu.AddPulsingMenuItem(m_BuildingId);
				m_AddedMenuItemPulse = true;
			}
			
			if (MenuLayerHUDBuildMenu.IsOpen() == false)
			{
				if (m_BuildMenu.IsPlayingAnimation("BuildButton_TutPulse") == false)
				{
					// The timer starts at zero, so the first pulse plays on the first frame the
					// animation is idle; while it plays, the timer is held at the full delay.
					m_PulseTimer -= Time.deltaTime;
					if (m_PulseTimer <= 0f)
					{
						m_PulseTimer = m_PulseDelay;
						m_BuildMenu.GetSubAnimationPlayer().PlaySequence("BuildButton_TutPulse", 9, 1f);
					}
				}
				else
				{
					m_PulseTimer = m_PulseDelay;
				}
			}
		}
	}
}
