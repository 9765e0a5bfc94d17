/*
 * Walks the player through the exchange popup for materials. The first Process reveals the premium
 * HUD element and waits. An "opnmissm" event jumps the phase to eHighlightTime. There a spotlight
 * is placed over the popup, and a message is queued once the spotlight is in position. The
 * spotlight is hidden after the message queue empties, and the quest claims on the next call.
 */
using UnityEngine;

public class QuestTypeTutorialIAPMaterials : QuestType {
	private enum Phase {
		eStartup,
        eWaitForMenu,
		eHighlightTime,
		eShowMessage,
		eDone,
	}
	
	private Phase m_Phase = new Phase();

	private MenuLayerExchangePopup m_Popup;
	
	public override void Init(QuestData data, int createdAtLevel) {
		base.Init(data, createdAtLevel);
		
		EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(OnMenu), "opnmissm");
	}

	public override void Process() {
		base.Process();
		
		if(m_Popup == null) {
			// Looked up on every call while it is null, and kept once found.
			m_Popup = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerExchangePopup") as MenuLayerExchangePopup;
		}

		switch(m_Phase) {
			case Phase.eStartup:
			    QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Premium, true);
				
				m_Phase = Phase.eWaitForMenu;
				break;

			case Phase.eWaitForMenu:
				break;

			case Phase.eHighlightTime:
				Jet.SVG.SVGEntity entity = m_Popup.GetSVGResource().Find("Popup_Null");
				MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
				// The spotlight is requested again on each call until IsInPosition reports true.
				// Only then is the message queued.
				MenuLayer2DSpotlight.GetInstance().ShowSpot2D(entity.GetWorldPosition(), 1000.0f, false);
				
				if(MenuLayer2DSpotlight.GetInstance().IsInPosition()) {
					MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialIAPMaterials"), MenuLayerMessage.Location.eTutorialBottom, -1f);

					m_Phase = Phase.eShowMessage;
				}
				break;

			case Phase.eShowMessage:
				if(MenuLayerMessage.GetMessageQueueCount() < 1) {
					MenuLayer2DSpotlight.GetInstance().HideSpot(false, true);
					m_Phase = Phase.eDone;
				}
				break;

			case Phase.eDone:
				m_State = QuestState.Claimed;
				break;
		}
	}

	private void OnMenu(object data) {
		// The phase only moves forward. An event during eStartup skips the visibility step, and
		// events from eHighlightTime onward are ignored.
		if(m_Phase < Phase.eHighlightTime) {
			m_Phase = Phase.eHighlightTime;
		}
	}
}
