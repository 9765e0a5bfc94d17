/*
 * Tutorial that spotlights the advert button in the exchange popup. Once the XP level reaches the
 * configured advert minimum, it waits for the popup-opening event; OnMenu then checks whether an
 * advert can cover the popup's premium cost and, if so, queues a hint. Process highlights the
 * button on the next call and removes the spotlight once no popup is shown.
 */
using UnityEngine;

public class QuestTypeTutorialAdMaterials : QuestType
{
	private enum Phase
	{
		eSetup,
		eWaitForMenu,
		eHighlightButton,
		eWaitForLaunch,
		eDone
	}
	
	private Phase m_Phase;
	private MenuLayerExchangePopup m_Popup;
	
	public QuestTypeTutorialAdMaterials()
	{
	}
	
	public override void Init( QuestData data, int createdAtLevel )
	{
		base.Init(data, createdAtLevel);
		// The handler is registered here, so the event can only move the phase on after Init;
		// OnMenu ignores it outside eWaitForMenu.
		EventManager.Instance().RegisterForEvent( OnMenu, "opnmissm" );
	}
	
	public override void Process()
	{
		base.Process();
		
		// The popup layer is looked up on each call until found; eHighlightButton reads it, so it
		// must exist by then.
		if( m_Popup == null )
		{
			m_Popup = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer( "MenuLayerExchangePopup" ) as MenuLayerExchangePopup;
		}
		
		switch( m_Phase )
		{
		case Phase.eSetup:
			if( Jet.Singleton<Economy>.Instance().XpLevelTruncated >= SettingsDatabase.Instance().GetIntSetting("INCENTIVISED_ADVERT_MIN_XP_LEVEL" ) )
			{
				m_Phase = Phase.eWaitForMenu;
			}
			break;
		case Phase.eWaitForMenu:
			// No work here; OnMenu advances this phase when the event fires.
			break;
		case Phase.eHighlightButton:
			{
				Jet.SVG.SVGEntity entity = m_Popup.GetSVGResource().Find( "AdvertButton" );
				MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
				MenuLayer2DSpotlight.GetInstance().ShowSpot2D( entity, false );
				m_Phase = Phase.eWaitForLaunch;
			}
			break;
		case Phase.eWaitForLaunch:
			// Waits until no popup is shown, then removes the spotlight and ends the sequence in
			// eDone.
			if( !MenuRoot.Instance().IsPopupShown() )
			{
				MenuLayer2DSpotlight.GetInstance().HideSpot( false, true );
				m_Phase = Phase.eDone;
			}
			break;
		case Phase.eDone:
			break;
		}
	}
	
	private void OnMenu( object data )
	{
		if( m_Phase == Phase.eWaitForMenu )
		{
			MenuLayerExchangePopup popup = MenuRoot.Instance().GetMenuLayer( "MenuLayerExchangePopup" ) as MenuLayerExchangePopup;
			
			// The null checks run first so GetCosts is never read on a missing popup; the premium
			// part of the costs decides whether an advert can be used.
			if( popup != null && popup.GetCosts() != null && Jet.Singleton<AdvertisingManager>.Instance().CanAdvertBeUsedToSpeedUp( popup.GetCosts().m_Premium ) )
			{
				m_Phase = Phase.eHighlightButton;
				MenuLayerMessage.QueueMessage( "You can watch a short video to earn the missing items!", MenuLayerMessage.Location.eTutorialBottom, -1 );
			}
		}
	}
}
