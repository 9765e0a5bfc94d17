/*
 * Introduces the store house when a store-full event fires. That event selects the store building,
 * tops up 3 Grass and sorts Grass to the top of the store menu. The per-frame state machine then
 * waits for the store house menu to be current and fully open, and queues two messages in order.
 * Finally it hides the spotlight and claims the quest. The event is registered in Init and
 * deregistered in Release.
 */
using UnityEngine;
using Jet;

public class QuestTypeTutorialStoreHouse : QuestType
{
	private enum Phase
	{
		eWaitForTrigger,
		eStart,
		eHighlightCapacity,
		eHighlightItem,
		eDone,
	}

	private const string RESOURCE_ID = "Grass";
	private const int RESOURCE_AMOUNT = 3;

	private Phase m_Phase;
	private MenuLayerHUDStoreHouse m_StoreMenu;
	private MenuLayerMessage m_MessageLayer;
	private Jet.SVG.SVGEntity m_ResourceCard;

	// Public methods

	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);
		QuestManager.Instance().SetElementVisibility(UIElement.eMenu_StoreHouse, true);
		EventManager.Instance().RegisterForEvent(OnStoreFull, "strful");
	}

	public override void Release()
	{
		base.Release();
		EventManager.Instance().DeRegisterForEvent(OnStoreFull, "strful");
	}

	public override void Process()
	{
		base.Process();

		// Every phase after this uses the spotlight singleton, so nothing advances until it
		// exists.
		if (MenuLayer2DSpotlight.GetInstance() == null)	return;

		if (m_StoreMenu == null)
		{
			m_StoreMenu = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerHUDStoreHouse") as MenuLayerHUDStoreHouse;
		}

		// Touch is taken for menus only from the capacity step on, not while waiting for the menu
		// to open.
		if (m_Phase > Phase.eStart)
		{
			CameraController.GetInstance().SetMenusHasTouch();
		}

		switch (m_Phase)
		{
		case Phase.eWaitForTrigger:
			{
				// Wait for callback
			}
			break;

		case Phase.eStart:
			{
				MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
				if (MenuRoot.Instance().GetCurrentMenuName() == "StoreHouse" && m_StoreMenu.IsFullyOpen())
				{
					m_StoreMenu.ClearMenuActionWhitelist();
					MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialStoreHouse1"), MenuLayerMessage.Location.eTutorialLeft);

					Jet.SVG.SVGEntity invSpace = m_StoreMenu.GetSVGResource().Find("InventorySpace");

					m_Phase = Phase.eHighlightCapacity;
				}
			}
			break;

		case Phase.eHighlightCapacity:
			{
				// The second message waits both for the spotlight to settle and for the first
				// message to clear.
				if (MenuLayer2DSpotlight.GetInstance().IsInPosition() && MenuLayerMessage.GetMessageQueueCount() < 1)
				{
					m_StoreMenu.ClearMenuActionWhitelist();
					MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialStoreHouse2"), MenuLayerMessage.Location.eTutorialLeft);
					m_ResourceCard = m_StoreMenu.GetResourceCard(RESOURCE_ID);

					m_Phase = Phase.eHighlightItem;
				}
			}
			break;

		case Phase.eHighlightItem:
			{
				MenuLayer2DSpotlight.GetInstance().HideSpot(false, true);
				m_StoreMenu.ClearMenuActionWhitelist();
				m_Phase = Phase.eDone;
			}
			break;

		case Phase.eDone:
			{
				m_State = QuestState.Claimed;
			}
			break;
		}
	}

	public void OnStoreFull(object data)
	{
		if (m_Phase == Phase.eWaitForTrigger)
		{
			Building building = GameWorld.GetInstance().FindBuildingByID("Store");
			
			// Uses Unity's object-to-bool conversion. If no store is found, the phase stays put
			// and a later store-full event tries again.
			if (building)
			{
				GameWorld.GetInstance().SelectBuilding(building, true);
				
				Singleton<Economy>.Instance().TopUpResource(RESOURCE_ID, RESOURCE_AMOUNT);
				MenuLayerHUDStoreHouse.SetSortToTop(RESOURCE_ID);
				
				m_Phase = Phase.eStart;
			}
		}
	}
}
