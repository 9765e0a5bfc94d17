/*
 * Prompts the player to tap a scavengable building. Selecting any such building queues a message,
 * hides the spotlight and claims the quest. Otherwise, with nothing selected and the XP level
 * above 2, a timer fires every 20 seconds, the first time on the first frame. When a popup may be
 * shown, it spotlights the first scavengable building on screen for 3.5 seconds.
 */
using UnityEngine;
using Jet;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

public class QuestTypeTutorialScavenging : QuestType
{
	private float m_PromptDelay = 20f;
	
	private float m_PromptTimer;
	private float m_EndPromptTimer;
	private ScavengableBuilding m_CurrentHighlight;

	// Public methods

	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);
		// The context remove option is made visible as soon as the quest starts.
		QuestManager.Instance().SetElementVisibility(UIElement.eContext_Remove, true);
	}

	public override void Process()
	{
		base.Process();

		if (m_State == QuestState.Claimed)
		{	
			return;
		}
		
		Building building = GameWorld.GetInstance().GetSelectedBuilding();
		ScavengableBuilding scavenge = building as ScavengableBuilding;

		if (scavenge != null)
		{
			MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialScavenging"), MenuLayerMessage.Location.eTutorialBottom);
			MenuLayer2DSpotlight.GetInstance().HideSpot(false, true);
			m_State = QuestState.Claimed;
		}
		else if (building == null && Singleton<Economy>.Instance().XpLevelTruncated > 2)
		{
			m_PromptTimer -= Time.deltaTime;
			if (m_PromptTimer <= 0)
			{
				if (PlayerProfile.Instance().IsSafeToShowPopup())
				{
					List<Building> buildings = GameWorld.GetInstance().GetAllBuildings();
					for (int i = 0; i < buildings.Count; i ++)
					{
						ScavengableBuilding builds = buildings[i] as ScavengableBuilding;
						if (builds != null)
						{
							// Buildings that project outside the camera's pixel width or height
							// are skipped, so the spot lands on the first one inside the screen
							// rectangle.
							Vector3 position = CameraController.GetInstance().GetCamera().WorldToScreenPoint(builds.transform.position);
							if (position.x < 0f || position.x > CameraController.GetInstance().GetCamera().pixelWidth ||
								position.y < 0f || position.y > CameraController.GetInstance().GetCamera().pixelHeight)
							{
								continue;
							}
						
							m_CurrentHighlight = builds;
							MenuLayer2DSpotlight.GetInstance().ShowTapIcon(true);
							MenuLayer2DSpotlight.GetInstance().ShowSpot3D(builds.transform.position, 10f, true);
							break;
						}
					}
				}

				// Both timers are reset even when no popup could be shown or no building was on
				// screen, so the next attempt waits the full 20 seconds.
				m_PromptTimer = m_PromptDelay;
				m_EndPromptTimer = 3.5f;
			}
		}

		if (m_CurrentHighlight != null)
		{
			m_EndPromptTimer -= Time.deltaTime;
			if (m_EndPromptTimer <= 0f)
			{
				m_CurrentHighlight = null;
				MenuLayer2DSpotlight.GetInstance().HideSpot(false, true);
			}
		}
	}
}
