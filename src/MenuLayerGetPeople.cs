/*
 * Shows the camp's population as a grid of 35 preallocated slots, where the player can buy a
 * settler for coins or pay premium to upgrade the sleeping shelter for more space. Refresh builds
 * the slot entities once and restyles them from PeopleManager's capacity and population. Process
 * handles the exit, buy and per-slot events, opening confirmation popups through
 * MenuLayerGenericPopup. Buying is deferred: AttemptBuy only sets a flag, and Process spends the
 * coins once the layer is idle and no popup is shown or queued. ConfirmBuy then adds the person
 * and starts the refresh timer. A timed Refresh(true) plays a one-time reveal animation for people
 * not yet seen on this menu.
 */
using System.Collections.Generic;
using Jet.Menus;
using UnityEngine;
using Jet.SVG;

public class MenuLayerGetPeople : MenuLayerYZMenu{
	/// <summary>
	/// Slot events are 1510 plus the slot index, matching the strings Refresh builds: slot 0 sends
	/// 1510 and slot 12 sends 1522.
	/// </summary>
	private enum MenuAction{
		eExit = 1501,
		eBuy = 1502,
		ePeople = 1510
	};


	/// <summary>
	/// Refresh replaces this with SettingsDatabase's cost for the current population, so 10 only
	/// holds before the first refresh.
	/// </summary>
	int m_BuyCamperPriceCoins = 10;

	//Translated SVG
	private SVGEntity m_BuyCamperLozenge;
	private SVGEntity m_BuyCamperNull;
	private SVGEntity m_BuyCamperButton;
	private SVGText m_BuyCamperPrice;
	private SVGEntity m_BuyCamperCoinIcon;
	private SVGText m_Capacity;
	private SVGText m_NumCampers;
	private SVGText m_BuyCamperLabel;
	private SVGText m_UpgradeSheltersCampCapacityLabel;

	//Procedural
	private SVGEntity m_Campers_NULL;
	private SVGEntity m_Backgrounds_Null;
	/// <summary>
	/// Capacity minus population, clamped to 0 by Refresh. The deferred buy in Process runs only
	/// when this is above 0.
	/// </summary>
	private int m_FreeSpace = 1;
	/// <summary>
	/// Set when m_RefreshInTime counts down to zero; the next focused Process then calls
	/// Refresh(true).
	/// </summary>
	private bool m_RefreshNeeded;
	private float m_RefreshInTime;


	/// <summary>
	/// Constructing one attaches a gold particle effect to the image, triggers it and plays a
	/// sound. Process then drives m_AnimRatio from 0 to 1 and removes the entry when it finishes.
	/// </summary>
	class RevealAnimData{
		public SVGImage m_Image;
		public float m_AnimRatio;
		SVGParticleSystem m_ParticleSystem;
		public RevealAnimData(SVGImage img){
			m_Image = img;
			m_ParticleSystem = new SVGParticleSystem();
			m_Image.AddChild(m_ParticleSystem);
			m_ParticleSystem.SetPosition(default(Vector4));
			m_ParticleSystem.LoadSystem("2DVFX/Achieve_Gold");
			m_ParticleSystem.Trigger();
			AudioManager.Instance().PlaySFX("SFX_PositiveLarge");
		}
	};
	/// <summary>
	/// The three lists below are indexed by slot, and each slot's null entity is the parent of its
	/// background and icon.
	/// </summary>
	private List<RevealAnimData> m_RevealAnim = 	new List<RevealAnimData>();
	private List<SVGImage> m_CamperIcons = 			new List<SVGImage>();
	private List<SVGImage> m_CamperBackgrounds = 	new List<SVGImage>();
	private List<SVGEntity> m_CamperNulls = 		new List<SVGEntity>();

	private Vector2 m_IconSize = new Vector2(137.0f,137.0f);

	/// <summary>
	/// Resting scale of a person icon; the reveal animation grows it to twice this and back.
	/// </summary>
	private float m_PersonScale = 0.88f;
	/// <summary>
	/// Set when a reveal plays, so that ExitPage asks the HUD to refresh its character messages.
	/// </summary>
	private bool m_SomeoneBought;

	/// <summary>
	/// The shelter level and premium cost found when a locked slot is tapped, and later used by
	/// UpgradeShelterConfirm. The tap code sets the level to -1 when no level is found.
	/// </summary>
	int m_UpgradeShelterLevel = -1;
	int m_UpgradeShelterCost = -1;
	/// <summary>
	/// Set by AttemptBuy and consumed by Process once the layer is idle and no popup is up.
	/// </summary>
	bool m_AttemptBuy=false;

	public override bool Instance(){
		bool ret = base.Instance();
		//
		m_PartialHideUnderPopups = true;
		//
		m_BuyCamperLozenge = GetSVGResource().Find( "Large_Lozenge_Button2" );
		m_BuyCamperNull = GetSVGResource().Find( "BuyCamperNull" );
		m_BuyCamperButton = GetSVGResource().Find( "BuyCamperButton" );
		m_BuyCamperCoinIcon = GetSVGResource().Find( "HUD_Icon_Currency" );
		m_BuyCamperPrice = GetSVGResource().FindText( "BuyCamper_Price" );
		m_BuyCamperLabel = GetSVGResource().FindText( "BuyCamper" );
		m_UpgradeSheltersCampCapacityLabel = GetSVGResource().FindText( "UpgradeSheltersCampCapacity" );
		m_Capacity = GetSVGResource().FindText( "Var:Capacity" );
		m_NumCampers = GetSVGResource().FindText( "Var:NumCampers" );
		//
		m_Campers_NULL = GetSVGResource().Find( "Campers_NULL" );
		m_Backgrounds_Null = GetSVGResource().Find( "Backgrounds_Null" );
		//
		return ret;
	}
#region Page Transitions
	/// <summary>
	/// Clears any pending buy. Refresh(false) shows unrevealed people as silhouettes and starts the
	/// timer that later reveals them with animation.
	/// </summary>
	public override void EnterPage(){
		base.EnterPage();
		//
		m_AttemptBuy = false;
		m_SomeoneBought = false;
		//
		Refresh( false );
	}
	
	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select) {
		if(!base.ExitPage(action)){
			return false;
		}
		//
		if( m_SomeoneBought )
		{
			MenuLayerHUDProgressIndicators.ForceCharacterMessageRefresh();
		}
		//
		return true;
	}
	#endregion                                          
	public override void Process(){
		base.Process();
		//
		// Don't respond to input if we are not the top layer.
		if( HasFocus() == false ){
			return;
		}
		// While any popup is open the refresh timer is held at 0.1 seconds, so refreshing resumes
		// shortly after popups close.
		if( MenuRoot.Instance().IsPopupShown(null) == true )
		{
			m_RefreshInTime=0.1f;
			return;
		}

		if( m_RefreshNeeded == true ){
			Refresh( true );
		}
		int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
		if(menuEvent != 0){

			MenuAction eventAction = (MenuAction)menuEvent;

			switch( eventAction ){
			case MenuAction.eExit:
				MenuLayerHUDCampStatus.OpenMenu( MenuLayerHUDCampStatus.Tab.ePeople );
				//
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				break;
			case MenuAction.eBuy:
				AttemptBuy( null );
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				break;
			}
			if(((int)eventAction >= (int)MenuAction.ePeople) &&
			   ((int)eventAction <= (int)MenuAction.ePeople+m_CamperNulls.Count))
			{
				// For example, event 1513 gives slot index 3.
				int index = (int)eventAction - (int)MenuAction.ePeople;
				// Dims the tapped slot. Refresh resets this opacity.
				m_CamperNulls[index].SetOpacity(0.1f);
				int maxPop = GameWorld.GetInstance().GetPeopleManager().GetPopCap();
				int testPop = GameWorld.GetInstance().GetPeopleManager().GetPopulationCount();
				// Slots at or past the population cap are locked, those below the population hold
				// a person, and the rest are empty but unlocked.
				if(index >= maxPop) //Unused space
				{
					// This is the larger of cap and population, not a count of free slots.
					int freeSpace = Mathf.Max(GameWorld.GetInstance().GetPeopleManager().GetPopCap(),
					                          GameWorld.GetInstance().GetPeopleManager().GetPopulationCount());
					int sleepingShelterLevel = -1;
					m_UpgradeShelterLevel = -1;
					m_UpgradeShelterCost = 0;
					int nextCampCapacity = 0;
					if(SleepingShelter.GetInstance() != null)
					{
						sleepingShelterLevel = SleepingShelter.GetInstance().GetLevel();
						// Steps up from the current shelter level until one has a pop cap above
						// freeSpace, or until no data exists for the next level. With a cap of 17,
						// a level that stays at 17 is skipped and one offering 20 is chosen,
						// giving 3 new spaces. The cost adds the premium value of the build time,
						// of each resource, of the coin cost and the premium cost itself.
						while(nextCampCapacity <= freeSpace)
						{
							sleepingShelterLevel++;
							EconomyLevelData shelterData = SleepingShelter.GetInstance().GetEconomyDataForLevel(sleepingShelterLevel);
							if(shelterData == null)break;//we are at the max level
							if(shelterData.m_PopCap > freeSpace)
							{
								nextCampCapacity = shelterData.m_PopCap;
								m_UpgradeShelterLevel = sleepingShelterLevel;
								int upgradeTotalTimeSec = shelterData.m_BuildTimeSeconds;
								m_UpgradeShelterCost = Jet.Singleton<Economy>.Instance().ConvertTimeToPremium(upgradeTotalTimeSec);
								Dictionary<string,int> resourceCost = shelterData.m_ResourceCosts;
								foreach(KeyValuePair<string,int> resourcePair in resourceCost)
								{
									m_UpgradeShelterCost += Jet.Singleton<Economy>.Instance().GetPremiumCostForResource(resourcePair.Key,resourcePair.Value);
								}
								m_UpgradeShelterCost += Jet.Singleton<Economy>.Instance().CoinsToPremium(shelterData.BuildCostCoins);
								m_UpgradeShelterCost += shelterData.BuildCostPremium;
								break;
							}
						}
					}
					// When no higher level is found, the tap only dims the slot.
					if(m_UpgradeShelterLevel > 0)
					{
						string body = DictionaryManager.GetPhraseFromDefultDictionary("UpgradeSheltersCampCapacityPopup");
						MenuLayerGenericPopup.PopupData buyData = new MenuLayerGenericPopup.PopupData();
						buyData.m_Title = "GetSpacePopupTitle";
						// The phrase is formatted with the premium cost and the number of spaces
						// gained.
						buyData.m_Message = string.Format(body,
						                                   m_UpgradeShelterCost,
						                                   nextCampCapacity - freeSpace);
						buyData.AddOption( "Cancel" );
						buyData.AddOption( "Ok", UpgradeShelterConfirm, "SVG/PNG/Lozenge_ButtonGreen.png" );
						buyData.m_ShowBackgroundGradient = false;
						MenuLayerGenericPopup.ForceShowPopup( buyData );
					}
				}
				else if(index < testPop) //Inhabited shelter
				{
					List<PeopleManager.Person> people = GameWorld.GetInstance( ).GetPeopleManager( ).GetAllPeople();
					// People are indexed in the same order Refresh uses to fill the icons.
					MenuLayerCharacterNamePopup.ShowPopup(people[index]);
				}
				else //Empty shelter
				{
					// Confirming runs AttemptBuy, which only flags the purchase for Process to
					// carry out.
					MenuLayerGenericPopup.PopupData yesNoData = new MenuLayerGenericPopup.PopupData();
					yesNoData.m_Title = "BuySettlerPopupTitle";
					yesNoData.m_Message = string.Format(DictionaryManager.GetPhraseFromDefultDictionary("BuySettlerPopup"),
					                                    m_BuyCamperPriceCoins);
					yesNoData.AddOption( "Cancel" );
					yesNoData.AddOption( "OK", AttemptBuy, "SVG/PNG/Lozenge_ButtonGreen.png" );
					yesNoData.m_ShowBackgroundGradient = false;
					MenuLayerGenericPopup.ForceShowPopup( yesNoData );
				}
				//
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
			}
		}
		//
		if((m_RefreshInTime > 0.0f) && (GetAnimState() == MenuLayer.AnimState.eAnim_Idle)){
			m_RefreshInTime -= Time.deltaTime;
			//
			if(m_RefreshInTime <= 0.0f){
				m_RefreshNeeded = true;
			}
		}
		//
		for(int i = m_RevealAnim.Count-1; i >= 0; --i){
			m_RevealAnim[i].m_AnimRatio += Time.deltaTime*4.0f;
			//
			if(m_RevealAnim[i].m_AnimRatio > 1.0f){
				m_RevealAnim[i].m_AnimRatio = 1.0f;
				//
				m_RevealAnim[i].m_Image.SetScale( m_PersonScale );
				//
				m_RevealAnim.RemoveAt(i);
			}
			else if(m_RevealAnim[i].m_AnimRatio < 0.5f){
				float ratio = m_RevealAnim[i].m_AnimRatio/0.5f;
				ratio = MathUtils.Easing.EaseIn(ratio,MathUtils.EasingType.Quadratic);
				//
				m_RevealAnim[i].m_Image.SetScale(Mathf.Lerp(m_PersonScale,m_PersonScale*2,ratio));
			}
			else{
				float ratio = (m_RevealAnim[i].m_AnimRatio-0.5f)/0.5f;
				ratio = MathUtils.Easing.EaseIn(ratio,MathUtils.EasingType.Quadratic);
				//
				m_RevealAnim[i].m_Image.SetScale(Mathf.Lerp(m_PersonScale*2,m_PersonScale,ratio));
			}
		}
		if( GetAnimState() == MenuLayer.AnimState.eAnim_Idle )
		{
			if( m_AttemptBuy )
			{
				// Waiting until no popup is shown or queued lets the confirmation popup close
				// before coins are spent. SpendResources calls ConfirmBuy on success.
				if( MenuRoot.Instance().IsPopupShown() == false && MenuRoot.Instance().IsPopupQueued() == false )
				{
					m_AttemptBuy=false;
					if(m_FreeSpace>0)
					{
						ResourceBundle cost=new ResourceBundle();
						cost.m_Coins=m_BuyCamperPriceCoins;
						Jet.Singleton<Economy>.Instance().SpendResources( cost, ConfirmBuy, null );
					}
				}
			}
		}
	}
		
		// 
	public void GoToStorePopup(){
		MenuLayerGenericPopup.PopupData opt = new MenuLayerGenericPopup.PopupData();
		opt.m_Title = "NotEnoughPremium";
		opt.m_Message = DictionaryManager.GetPhraseFromDefultDictionary("NotEnoughPremiumPopup");
		opt.AddOption( "Yes", GoToStore, "SVG/PNG/Lozenge_ButtonGreen.png" );
		opt.AddOption( "No" );
		MenuLayerGenericPopup.QueuePopup( opt );
	}
	
	public void GoToStore(object o=null){
		MenuRoot.Instance().StartMenu("IAP",false);			
	}

	/// <summary>
	/// When premium covers the cost, it is deducted, the shelter jumps to the chosen level and a
	/// refresh is scheduled almost at once; otherwise the store offer is queued.
	/// </summary>
	public void UpgradeShelterConfirm(MenuLayerGenericPopup.PopupData data){
		if(Jet.Singleton<Economy>.Instance().Premium >= m_UpgradeShelterCost){
			Jet.Singleton<Economy>.Instance().Premium -= m_UpgradeShelterCost;
			SleepingShelter.GetInstance().SetLevel(m_UpgradeShelterLevel);
			m_RefreshInTime = 0.01f;
		}else{
			GoToStorePopup();
		}
	}
	/// <summary>
	/// The data argument is unused, so this works both as a popup callback and from the buy button
	/// with null.
	/// </summary>
	public void AttemptBuy(MenuLayerGenericPopup.PopupData data)
	{
		m_AttemptBuy=true;
	}
	/// <summary>
	/// A short delay lets the new person be added before Refresh(true) reveals them with animation.
	/// </summary>
	public  void ConfirmBuy()
	{
		GameWorld.GetInstance().GetPeopleManager().TriggerPopulationIncrease(1,false);
		GameWorld.GetInstance().RequestAutoSave();
		m_RefreshInTime=0.5f;
	}

	private void Refresh(bool animateNewPeople){
		//Hard cap at 35 since that's just over double the standard 17 pop we have
		int targetPreallocatedShelters = 35;
		// Seven slots per row with spacing of 1.1 icon widths, which is about 150.7 units.
		int campersPerRow = 7;
		float placementX = 0.0f;
		float finalPosX = 0.0f;
		float posY =0.0f;
		float remainingEntriesInRow = campersPerRow;
		float spacing = m_IconSize.x*1.1f;
		//
		//Refresh static stuff
		int campCapacity = GameWorld.GetInstance().GetPeopleManager().GetPopCap();
		int numCampers = GameWorld.GetInstance().GetPeopleManager().GetPopulationCount();
		m_Capacity.SetNumber( campCapacity, SVGTextNumberFormat.SVGTextNumberFormat_General );
		m_NumCampers.SetNumber( numCampers, SVGTextNumberFormat.SVGTextNumberFormat_General );
		m_FreeSpace = campCapacity - numCampers;
		if(m_FreeSpace<0)m_FreeSpace=0;
		if(m_FreeSpace>0)
		{
			m_BuyCamperLozenge.SetOpacity(1.0f);
			m_BuyCamperPrice.SetVisible(true);
			m_BuyCamperCoinIcon.SetVisible(true);
			m_BuyCamperLabel.SetTextTag("BuyCamper");
		}
		else
		{
			m_BuyCamperLozenge.SetOpacity(0.25f);
			m_BuyCamperPrice.SetVisible(false);
			m_BuyCamperCoinIcon.SetVisible(false);
			m_BuyCamperLabel.SetTextTag("CampFull");
		}
		//we are out of space to unlock more
		m_UpgradeSheltersCampCapacityLabel.SetVisible(campCapacity<targetPreallocatedShelters);
		//we have capacity for another camper
		m_BuyCamperNull.SetVisible(numCampers<targetPreallocatedShelters);
		// The price depends on the current population, so it can change after every purchase.
		m_BuyCamperPriceCoins = SettingsDatabase.Instance().GetNewPersonCost(numCampers);
		m_RefreshNeeded = false;
		m_BuyCamperPrice.SetText(m_BuyCamperPriceCoins.ToString());
		//
		//Remake visual of unlocked preallocated slots, if needed
		while(m_CamperNulls.Count < targetPreallocatedShelters)
		{
			SVGEntity NewNull = new SVGEntity();
			// Each new slot gets an option that writes 1510 plus its index into MenuEvent. Slots
			// are created once and reused on later refreshes.
			AddOption(NewNull,"SetIntProperty( MenuEvent, 15"+(10+m_CamperNulls.Count)+")");
			m_Campers_NULL.AddChild(NewNull);
			m_CamperNulls.Add(NewNull);
		}
		while(m_CamperBackgrounds.Count < targetPreallocatedShelters)
		{
			SVGImage NewBackground = new SVGImage();
			m_CamperNulls[m_CamperBackgrounds.Count].AddChild(NewBackground);
			NewBackground.SetTexture("SVG/PNG/HUD_BuildItem_ThumbFrame.png");
			NewBackground.SetAnchor(-(m_IconSize*0.5f));
			NewBackground.SetSize(m_IconSize);
			NewBackground.SetScale(1.0f);
			m_CamperBackgrounds.Add(NewBackground);
		}
		while(m_CamperIcons.Count < targetPreallocatedShelters)
		{
			SVGImage NewImage = new SVGImage();
			m_CamperNulls[m_CamperIcons.Count].AddChild(NewImage);//
			NewImage.SetTexture("SVG/PNG/HUD_Icon_Population.png");
			NewImage.SetAnchor(-(m_IconSize*0.5f));
			NewImage.SetSize(m_IconSize);
			NewImage.SetScale(m_PersonScale);
			m_CamperIcons.Add(NewImage);
		}
		//
		//Refresh the active ones
		List<PeopleManager.Person> people = GameWorld.GetInstance( ).GetPeopleManager( ).GetAllPeople();
		//
		for(int i=0;i<m_CamperBackgrounds.Count;++i){
			SVGImage camper = m_CamperBackgrounds[i];
			camper.SetVisible(true);
			m_CamperNulls[i].SetPosition(new Vector4(placementX,posY));
			m_CamperNulls[i].SetOpacity(1.0f);
			//
			remainingEntriesInRow -= 1.0f;
			if(remainingEntriesInRow <= 0.0f){
				remainingEntriesInRow = campersPerRow;
				finalPosX = placementX;
				placementX = 0.0f;
				posY += spacing;
			}
			else{
				placementX += spacing;
			}
		}
		for(int i=0;i<m_CamperIcons.Count;++i){
			SVGImage camper = m_CamperIcons[i];
			// An occupied slot shows the person's render. A person not yet revealed is either
			// animated and marked revealed, or drawn as a silhouette with a 0.1 second refresh
			// scheduled, which later animates them.
			if(numCampers>i){
				camper.SetTextureFromPath("SVG/PNG/CharacterRenders/" + people[i].CharacterAssetID);
				camper.SetColour(Color.white);
				camper.SetOpacity(1.0f);
				camper.SetScale(m_PersonScale);//
				//
				if(people[i].m_RevealedOnShelterMenu == false){
					if(animateNewPeople == true){
						people[i].m_RevealedOnShelterMenu = true;
						//
						RevealAnim(camper);
					}
					else{
						camper.SetColour(Color.black);
						camper.SetOpacity(0.5f);
						camper.SetTexture("SVG/PNG/HUD_Icon_Population.png");
						camper.SetScale(m_PersonScale);//
						//
						m_RefreshInTime = 0.1f;
					}
				}
			}
			else if(campCapacity>i){
				camper.SetColour(Color.black);
				camper.SetOpacity(0.5f);
				camper.SetTexture("SVG/PNG/HUD_Icon_Population.png");
				camper.SetScale(m_PersonScale);//
			}else{
				//empty unlocked
				camper.SetColour(Color.white);
				camper.SetOpacity(1.0f);
				camper.SetTexture("SVG/PNG/PadlockIcon.png");
				// Beyond capacity: a padlock, drawn narrower than a person icon.
				camper.SetScale(new Vector2(m_PersonScale*0.6f,m_PersonScale));
			}
		}
		//
		float dynamicYOffset = 75;
		// Centres the grid on half its extent, shifted by the fixed offset. With 35 slots this
		// gives x of about -452.1 and y of about -376.75 + 75.
		m_Campers_NULL.SetPosition(new Vector4(-(finalPosX*0.5f),-(posY*0.5f) + dynamicYOffset));
		m_Backgrounds_Null.SetPosition(new Vector4(-(finalPosX*0.5f),-(posY*0.5f) + dynamicYOffset));
	}

	/// <summary>
	/// Marking a purchase here makes ExitPage refresh the HUD character messages.
	/// </summary>
	private void RevealAnim(SVGImage toAnimate){
		m_RevealAnim.Add(new RevealAnimData(toAnimate));
		m_SomeoneBought = true;
	}
}
