/*
 * Follows a harvest of the resource named in the quest data back to the store. After the
 * harvest-complete event, the camera follows a person carrying that resource. Once the store has
 * that resource pending, the quest waits for its collection. After collection it releases the
 * camera and requests an autosave. Later, once the spotlight is in position, it waits 1.25 seconds
 * or for the quests menu, then restores the harvest entry point and claims. Only the phase is
 * saved.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class QuestTypeTutorialReturnHarvest : QuestType
{
	private enum Phase
	{
		eWaitForHarvest,
		eWaitForReturn,
		eWaitForCollect,
		eHighlightCampFire,
		eDone,
	}

	private Phase m_Phase;
	private PeopleManager.Person m_TargetPerson;
	private float m_StateTimer = 1.25f;
	private string m_Resource = string.Empty;

	// Public methods

	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);
		EventManager.Instance().RegisterForEvent(OnComplete, "hvstcmp");
		EventManager.Instance().RegisterForEvent(OnReturned, "hvstret");
		EventManager.Instance().RegisterForEvent(OnCollected, "hvstcol");
		m_Resource = data.m_Data;
		Jet.Debug.Assert(string.IsNullOrEmpty(m_Resource) == false, string.Empty);
	}

	public override void Process()
	{
		base.Process();

		Store store = GameWorld.GetInstance().FindBuildingByID("Store") as Store;
		// This check runs before the switch on each frame, so a resource already pending at the
		// store jumps straight to waiting for collection, even if no carrier was tracked.
		if (m_Phase <= Phase.eWaitForReturn &&
		    store != null && store.GetPendingResources().ContainsKey(m_Resource))
		{
			MenuLayer2DSpotlight.GetInstance().SetLetterBox(false);
			m_Phase = Phase.eWaitForCollect;
		}
		
		switch (m_Phase)
		{
		case Phase.eWaitForHarvest:
			break;

		case Phase.eWaitForReturn:
			// Retries each frame until a carrier is found; after that, further calls do nothing
			// and return false.
			TrackResourceCarrier();
			break;

		case Phase.eWaitForCollect:
			break;

		case Phase.eHighlightCampFire:
			{
				MenuLayer2DSpotlight.GetInstance().SetLetterBox(false);
				CameraController.GetInstance().SetFocusOnCharacter(null);
				m_Phase = Phase.eDone;
				GameWorld.GetInstance().RequestAutoSave();
			}
			break;

		case Phase.eDone:
			{
				if (MenuLayer2DSpotlight.GetInstance().IsInPosition())
				{
					m_StateTimer -= Time.deltaTime;
					if (m_StateTimer <= 0f || MenuRoot.Instance().GetCurrentMenuName() == "Quests")
					{
						QuestManager.Instance().SetElementVisibility(UIElement.eAction_HarvestEntryPoint, true);
						CameraController.GetInstance().SetFocusOnLocation(false);
						MenuLayer2DSpotlight.GetInstance().HideSpot(false, true);
						m_State = QuestState.Claimed;
					}
				}
			}
			break;
		}
	}

	// Callback method

	private void OnComplete(object data)
	{
		if (m_Phase == Phase.eWaitForHarvest)
		{
			// Only a water harvest gets the letterbox and narrator message; other resources
			// advance without them.
			if (m_Resource == "Water")
			{
				MenuLayer2DSpotlight.GetInstance().SetLetterBox(true);
				MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialReturnHarvest"), MenuLayerMessage.Location.eNarrator, 9f);
			}

			m_Phase = Phase.eWaitForReturn;
		}
	}

	private void OnReturned(object data)
	{

	}

	private void OnCollected(object data)
	{
		string resource = (string) data;

		if (m_Phase <= Phase.eWaitForCollect)
		{
			if (resource == m_Resource)
			{
				// TrackResourceCarrier returns true only when it newly picks a carrier. If none
				// was followed yet and someone still carries this resource, the camera switches to
				// them and the next collection event ends the step.
				if (TrackResourceCarrier() == false)
				{
					m_Phase = Phase.eHighlightCampFire;
				}
			}
		}
	}

	private bool TrackResourceCarrier()
	{
		if (m_TargetPerson == null)
		{
			var people = GameWorld.GetInstance().GetPeopleManager().GetAllPeople();
			for (int i = 0; i < people.Count; i ++)
			{
				// The loop does not break, so with several carriers the last matching person in
				// the list is followed.
				if (people[i].GetCarryingResourceAmount() > 0 && people[i].GetCarryingResourceID() == m_Resource)
				{
					m_TargetPerson = people[i];
				}
			}

			if (m_TargetPerson != null)
			{
				CameraController.GetInstance().SetFocusOnCharacter(m_TargetPerson.GetAICharacter());
				return true;
			}
		}

		return false;
	}

	// Serialization

	public override void Serialize(ref JObject data)
	{
		base.Serialize(ref data);

		data["Phase"] = (int) m_Phase;
	}

	public override void DeSerialize(JToken data)
	{
		base.DeSerialize(data);

		JToken phase = data["Phase"];
		if (phase != null)
		{
			// Any saved phase before eDone reloads as eWaitForHarvest, since the tracked person is
			// not saved. eDone is kept, so a finished quest only runs its claim step.
			m_Phase = (Phase) (int) phase;
			if (m_Phase < Phase.eDone)
			{
				m_Phase = Phase.eWaitForHarvest;
			}
		}
	}
}
