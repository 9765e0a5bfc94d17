/*
 * Same flow as the materials tutorial, but for the speed-up popup. Startup reveals both the
 * speed-up context element and the premium HUD element. An "openspd" event moves the phase to
 * eHighlightTime, where "Popup_Null" is spotlighted with 600 passed as its size. The message is
 * queued once the spotlight is in position. The spotlight is hidden when the queue empties, and
 * the quest claims on the following call.
 */
using UnityEngine;

public class QuestTypeTutorialIAPSpeedUp : QuestType {
	private enum Phase {
		eStartup,
        eWaitForMenu,
		eHighlightTime,
		eShowMessage,
		eDone,
	}
	
	private Phase m_Phase = new Phase();

	private MenuLayerSpeedUpPopup m_Popup;
	
	public override void Init(QuestData data, int createdAtLevel) {
		base.Init(data, createdAtLevel);
		
		EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(OnMenu), "openspd");
	}
	
	public override void Process() {
		base.Process();
		
		if(m_Popup == null) {
			// Looked up on every call while it is null, and kept once found.
			m_Popup = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerSpeedUpPopup") as MenuLayerSpeedUpPopup;
		}

		switch(m_Phase) {
			case Phase.eStartup:
			    QuestManager.Instance().SetElementVisibility(UIElement.eContext_SpeedUp, true);
			    QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Premium, true);
				
				m_Phase = Phase.eWaitForMenu;
				break;
				
			case Phase.eWaitForMenu:
				    break;
				
			case Phase.eHighlightTime:
				Jet.SVG.SVGEntity entity = m_Popup.GetSVGResource().Find("Popup_Null");
				MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
				// The spotlight is re-requested on each call until IsInPosition reports true. Then
				// the message is queued.
				MenuLayer2DSpotlight.GetInstance().ShowSpot2D(entity.GetWorldPosition(), 600.0f, false);
				
				if(MenuLayer2DSpotlight.GetInstance().IsInPosition()) {
					MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialIAPSpeedUp"), MenuLayerMessage.Location.eTutorialBottom, -1f);

					m_Phase = Phase.eShowMessage;
				}
				break;
				
			case Phase.eShowMessage:
				// Waits for the player to clear the message before hiding the spotlight.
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
		// The phase only moves forward. An event during eStartup skips both visibility calls, and
		// events from eHighlightTime onward are ignored.
		if(m_Phase < Phase.eHighlightTime) {
			m_Phase = Phase.eHighlightTime;
		}
	}
}
