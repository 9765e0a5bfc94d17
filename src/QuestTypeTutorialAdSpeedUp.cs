/*
 * Tutorial that spotlights the advert button in the speed-up popup. After the XP level reaches the
 * configured advert minimum, it waits for the speed-up popup event; OnMenu checks that the popup
 * has a valid cost an advert can cover and queues a hint. The next Process call highlights the
 * button, and the spotlight is removed once no popup remains shown.
 */
using UnityEngine;

public class QuestTypeTutorialAdSpeedUp : QuestType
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
	private MenuLayerSpeedUpPopup m_Popup;

	public QuestTypeTutorialAdSpeedUp()
	{
	}
	
	public override void Init( QuestData data, int createdAtLevel )
	{
		base.Init(data, createdAtLevel);
		// Registering here means the event can only advance the phase after Init, and OnMenu acts
		// only in eWaitForMenu.
		EventManager.Instance().RegisterForEvent( OnMenu, "openspd" );
	}
	
	public override void Process()
	{
		base.Process();
		
		// Looked up lazily until found, since eHighlightButton reads the popup's SVG resource.
		if( m_Popup == null )
		{
			m_Popup = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer( "MenuLayerSpeedUpPopup" ) as MenuLayerSpeedUpPopup;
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
			// Left to OnMenu, which moves on to eHighlightButton when the popup event qualifies.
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
			// The spotlight stays until no popup is shown, then is hidden and the phase ends.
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
			MenuLayerSpeedUpPopup popup = MenuRoot.Instance().GetMenuLayer( "MenuLayerSpeedUpPopup" ) as MenuLayerSpeedUpPopup;

			// A cost of -1 or below is rejected before the advertising manager is asked; a cost of
			// 0 passes this check and is passed on.
			if( popup != null && popup.GetCost() > -1 && Jet.Singleton<AdvertisingManager>.Instance().CanAdvertBeUsedToSpeedUp( popup.GetCost() ) )
			{
				m_Phase = Phase.eHighlightButton;
				MenuLayerMessage.QueueMessage( "You can watch a short advert to instantly Accelerate your building!", MenuLayerMessage.Location.eTutorialBottom, -1 );
			}
		}
	}
}
