/*
 * Runs the first-camp-fire tutorial as an outer phase machine with an inner build machine. People
 * are sent to a circle around the focal point, and once the first one stops, the camp fire costs
 * are topped up. The player is then led through opening the build menu, picking the camp fire and
 * placing it, with whitelists limiting what the menu allows at each step. When the fire finishes
 * building, people gather and celebrate for one call and the quest is claimed. Only the outer
 * phase is saved, and loading any phase before eConfirmPlacement restarts the whole sequence.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class QuestTypeTutorialBuildMenu : QuestTypeTutorial
{
	private enum BuildPhase
	{
		eStartPhase,
		eOpenMenu,
		eSelectBuilding,
		ePlaceBuilding
	}
	
	private enum Phase
	{
		eFollowPeople,
		eTrackPerson,
		eBuildFire,
		eConfirmPlacement,
		eGatherAtFire,
		eDone
	}
	
	private Phase m_Phase;
	private BuildPhase m_BuildPhase;
	private AICharacter m_CharacterToFollow;
	private MenuLayerHUDBuildMenu m_BuildMenu;
	private MenuLayerTutorial m_TutorialLayer;
	private List<AICharacter> m_AllAI = new List<AICharacter>();
	private float m_StateTimer = 3.0f;
	
	public override void Process()
	{
		base.Process();
		
		// Returns only when the world is not fully loaded and no scene load is in progress; either
		// condition alone lets processing continue.
		if( !GameWorld.GetInstance().IsFullyLoaded() && !Game.Instance().IsLoadingScene() )
			return;
		
		if( m_BuildMenu == null )
		{
			m_BuildMenu = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer( "MenuLayerHUDBuildMenu" ) as MenuLayerHUDBuildMenu;
		}
		
		if( m_TutorialLayer == null )
		{
			m_TutorialLayer = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer( "MenuLayerTutorial" ) as MenuLayerTutorial;
		}
		
		// The first person in the list is indexed, so at least one person must exist by this
		// point.
		if( m_CharacterToFollow == null )
		{
			// choose person to follow
			m_CharacterToFollow = GameWorld.GetInstance().GetPeopleManager().GetAllPeople()[0].GetAICharacter();
		}
		
		// If that person has no AI character, the step waits for a later call.
		if( m_CharacterToFollow == null )
		{
			return;
		}
		
		switch( m_Phase )
		{
		case Phase.eFollowPeople:
			{
				// Restricts the build menu to the camp fire until eConfirmPlacement clears the
				// item whitelist.
				m_BuildMenu.SetItemWhitelist( new List<string>(){ "CampFire" } );
			
				// List all characters
			
				List<PeopleManager.Person> everyone = GameWorld.GetInstance().GetPeopleManager().GetAllPeople();
				for( int i=0; i < everyone.Count; ++ i )
				{
					m_AllAI.Add( everyone[i].GetAICharacter() );
				}
			
				// People are spread evenly on a circle of radius 5 about the focal point; with 4
				// people the step is 90 degrees, giving targets at 0, 90, 180 and 270 degrees
				// about the up axis.
				float angle = (360.0f / everyone.Count);
				for( int i=0; i < m_AllAI.Count; ++ i )
				{
					if( i == 0 )
					{
						// The first character is the one whose travel eTrackPerson watches.
						m_CharacterToFollow = m_AllAI[i];
					}
					Quaternion rotate = Quaternion.AngleAxis( angle * i, Vector3.up );
					Vector3 pos = m_FocalPoint + (rotate * Vector3.forward * 5.0f);
					m_AllAI[i].MoveToLocation( pos );
				}
			
				SendStepCompleteAnalytic( "FollowPeople" );
				m_Phase = Phase.eTrackPerson;
			}
			break;

		case Phase.eTrackPerson:
			// Only the first character's arrival is checked before moving on.
			if( !m_CharacterToFollow.IsTravelling() )
			{
				m_Phase = Phase.eBuildFire;
			
				SendStepCompleteAnalytic( "TrackPerson" );

				// give the tutorial player the resources needed for the camp fire
				EconomyLevelData campFire = EconomyDatabase.Instance().GetEntry( "CampFire", 1 );
				foreach( KeyValuePair<string, int> resource in campFire.m_ResourceCosts )
    				Jet.Singleton<Economy>.Instance().TopUpResource( resource.Key, resource.Value );
				
				GameWorld.GetInstance().RequestAutoSave();
			}
			break;

		case Phase.eBuildFire:
			// While the build menu is open the camera target shifts 5 units along x from the focal
			// point.
			Vector3 offset = (MenuLayerHUDBuildMenu.IsOpen()) ? (new Vector3(5.0f, 0.0f, 0.0f)) : (Vector3.zero);

			CameraController.GetInstance().SetFocusOnLocation( true, m_FocalPoint + offset, false );
			CameraController.GetInstance().RotateTowardsNorth( Time.deltaTime, 2.0f );
			CameraController.GetInstance().ZoomToDefaultRatio( Time.deltaTime, 5.0f );

			// Inner steps inside eBuildFire; closing the menu during selection returns to
			// eStartPhase, which re-enables the open action and the pulse.
			switch ( m_BuildPhase )
			{
			case BuildPhase.eStartPhase:
				// Only the open action is allowed while the build button pulses.
				m_BuildMenu.ClearMenuActionWhitelist();
				m_BuildMenu.WhitelistMeunAction( MenuLayerHUDBuildMenu.MenuAction.eOpen );
				MenuLayer2DSpotlight.GetInstance().HideSpot( false, true );
				QuestManager.Instance().SetElementVisibility( UIElement.eBuild_OpenClose, true );
				QuestManager.Instance().SetElementVisibility( UIElement.eHUD_Alert, true );
				QuestManager.Instance().SetElementVisibility( UIElement.eHUD_Settings, true );
				QuestManager.Instance().SetElementVisibility( UIElement.eHUD_Notifications, true );
				QuestManager.Instance().SetElementVisibility( UIElement.eHUD_Inbox, true );
				QuestManager.Instance().SetElementVisibility( UIElement.eHUD_Achievements, true);
			
				MenuLayerHUD hudLayer = MenuRoot.Instance().GetMenuLayer("MenuLayerHUD") as MenuLayerHUD;
				hudLayer.UpdateNotificationCounters();

				// enable the pulsating animation
				m_BuildMenu.GetSubAnimationPlayer().PlaySequence("BuildButton_TutPulse", -1, 1.0f, false, 0.0f );
				m_BuildPhase = BuildPhase.eOpenMenu;
				break;
					
			case BuildPhase.eOpenMenu:
				if( MenuLayerHUDBuildMenu.IsOpen() )
				{
					MenuLayer2DSpotlight.GetInstance().SetLayerBehindMenus();
					MenuLayer2DSpotlight.GetInstance().ShowSpot3D( m_FocalPoint, 10.0f, false );
					
					m_BuildMenu.ClearMenuActionWhitelist();
					// Once the menu is open, only the eUpdateItem0 action stays allowed, and the
					// spotlight marks the focal point.
					m_BuildMenu.WhitelistMeunAction( MenuLayerHUDBuildMenu.MenuAction.eUpdateItem0 );
					// stop the pulsating animation + start the camfire icon animation
					m_BuildMenu.GetSubAnimationPlayer().StopLooping();
					m_TutorialLayer.GetSubAnimationPlayer().StopLooping();
					m_TutorialLayer.GetSubAnimationPlayer().QueueSequence("PlaceBuilding_In",0,1.0f,false,0.0f);
					m_TutorialLayer.GetSubAnimationPlayer().QueueSequence("PlaceBuilding_Idle",-1,1.0f,false,0.0f);
					SendStepCompleteAnalytic( "OpenMenu" );
					m_BuildPhase = BuildPhase.eSelectBuilding;
				}
				break;
				
			case BuildPhase.eSelectBuilding:
				if( m_BuildMenu.IsItemSelected() )
				{
					m_TutorialLayer.GetSubAnimationPlayer().StopLooping();
					m_TutorialLayer.GetSubAnimationPlayer().QueueSequence("PlaceBuilding_Out",0,1.0f,false,0.0f);
					SendStepCompleteAnalytic( "SelectBuilding" );
					m_BuildPhase = BuildPhase.ePlaceBuilding;
				}
				else if( !MenuLayerHUDBuildMenu.IsOpen() )
				{
					m_TutorialLayer.GetSubAnimationPlayer().StopLooping();
					m_TutorialLayer.GetSubAnimationPlayer().QueueSequence("PlaceBuilding_Out",0,1.0f,false,0.0f);
					m_BuildPhase = BuildPhase.eStartPhase;
				}
				break;
					
			case BuildPhase.ePlaceBuilding:
				// Losing the selection with no camp fire in the world returns to selection; a camp
				// fire that is no longer being dragged ends placement and moves to
				// eConfirmPlacement.
				if( CampFire.GetInstance() == null && !m_BuildMenu.IsItemSelected() )
				{
					m_BuildPhase = BuildPhase.eSelectBuilding;
				}
				else if( CampFire.GetInstance() != null && !CampFire.GetInstance().IsBeingDragged() )
				{
					CameraController.GetInstance().SetFocusOnCharacter(null);
					m_Phase = Phase.eConfirmPlacement;
					SendStepCompleteAnalytic( "PlaceBuilding" );
					MenuLayerMessage.QueueMessage( Jet.SVG.DictionaryManager.GetPhraseFromDefultDictionary( "TutorialMoveBuildings" ),
											   MenuLayerMessage.Location.eTutorialLeft, -1 );
					GameWorld.GetInstance().RequestAutoSave();
				}
				break;
			}
			break;
			
		case Phase.eConfirmPlacement:
			// While a camp fire exists, the menu action whitelist is cleared on every call.
			if( CampFire.GetInstance() != null )
			{
				m_BuildMenu.ClearMenuActionWhitelist();
			}
				
			// The tutorial moves on only after the camp fire has left its build or upgrade state;
			// the whitelists and spotlight are then removed and the camera focus released.
			if( CampFire.GetInstance() != null && !CampFire.GetInstance().IsInBuildOrUpgradeState() )
			{
				m_BuildMenu.ClearItemWhitelist();
				m_BuildMenu.ClearMenuActionWhitelist();
				MenuLayer2DSpotlight.GetInstance().HideSpot( false, true );

				CameraController.GetInstance().SetFocusOnLocation( false );
			
				SendStepCompleteAnalytic( "ConfirmPlacement" );
				CampFire.GetInstance().SetGatherAtFire( true );
				m_Phase = Phase.eGatherAtFire;
			}
			break;
		
		case Phase.eGatherAtFire:
			// The celebration lasts one Process call: on the next call eDone turns it and the
			// gathering off and claims the quest.
			AICharacter.SetGlobalCelebration( true );
			CameraController.GetInstance().SetFocusOnCharacter(null);
			m_Phase = Phase.eDone;
			m_StateTimer = 3.0f;
			break;
			
		case Phase.eDone:
			// Relies on the camp fire still existing, as it did when eConfirmPlacement finished.
			CampFire.GetInstance().SetGatherAtFire( false );
			AICharacter.SetGlobalCelebration( false );
			m_State = QuestState.Claimed;
			break;
		}
	}

	public override void Serialize( ref JObject data )
	{
		base.Serialize( ref data );
		// Only the outer phase is stored; the build sub-phase, followed character and AI list
		// start from their defaults after loading.
		data[ "Phase" ] = (int)m_Phase;
	}
	
	public override void DeSerialize( JToken data )
	{
		base.DeSerialize( data );
		
		// A save without a Phase key keeps the default eFollowPeople.
		if( data[ "Phase" ] != null )
		{
			// A saved phase before eConfirmPlacement restarts at eFollowPeople; a save in
			// eBuildFire (2) loads as eFollowPeople (0), while eConfirmPlacement (3) and later are
			// kept.
			m_Phase = (Phase)(int)data[ "Phase" ];
			
			// deprecate gathered people for save / progress erase
			if( m_Phase < Phase.eConfirmPlacement )
			{
				m_Phase = Phase.eFollowPeople;
			}
		}
	}
}
