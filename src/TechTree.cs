/*
 * Tracks how many of each building type are standing and the highest level each type has reached,
 * then uses those counts together with economy level data to decide whether a building can be
 * placed or upgraded. OnCreateBuilding, OnRemoveBuilding and OnBuildingSetLevel feed two
 * dictionaries that the purchase checks read. A purchase check runs three tests in order (caps,
 * then prerequisites, then resources) and stops at the first failure, recording why.
 * GetUpgradeAvailability, GetUpgradePotential and GetBuildMenuNotificationCount turn those results
 * and live building states into a state or count for the build menu. The popup methods queue hint
 * dialogs that point the player to a building that can supply a resource or people.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using Jet.SVG;
using Newtonsoft.Json;

public class TechTree 
{
	#region Tech Tree Meta Data Management

	/// <summary>
	/// The tech tree tracks which buildings the player has built up to enforce pre-requisites etc
	/// </summary>
	
	private static TechTree s_Instance = null;
	
	/// <summary>
	/// Key is the building database id and value is the number standing. A key can be present with
	/// a count of 0 after removals, which the cap and prerequisite checks treat differently from a
	/// key that was never seen.
	/// </summary>
	private Dictionary<string, int> m_BuildingCounts = new Dictionary<string,int>();//Tracks the number of a given building type that are currently standing
	/// <summary>
	/// Highest level reached per building id. It only ever rises through OnBuildingSetLevel and
	/// drops back to 0 only when the last building of that type is removed.
	/// </summary>
	private Dictionary<string, int> m_BuildingPeakLevels = new Dictionary<string,int>();//Tracks the Levels Upgraded to in the past
	
	public TechTree() 
	{
			
	}
	
	/// <summary>
	/// Creates the shared tracker on first call and returns the same object after that. The
	/// constructor is public, so an instance made with new has its own empty dictionaries and does
	/// not share this state.
	/// </summary>
	public static TechTree Instance() 
	{
		if (s_Instance == null) 
		{
			s_Instance = new TechTree();
		}
		
		return s_Instance;
	}

	/// <summary>
	/// Counts one more standing building of this type. The first time an id is seen its peak level
	/// is seeded with 0, so later peak lookups for that id find an entry.
	/// </summary>
	public void OnCreateBuilding(string databaseId)
	{
        if (m_BuildingCounts.ContainsKey(databaseId) == true)
        {
            m_BuildingCounts[databaseId]++;
        }
        else
        {
            m_BuildingCounts.Add(databaseId, 1);
            // Seeding with 0 means the peak entry exists from the first placement on, before any
            // level is reported through OnBuildingSetLevel.
            OnBuildingSetLevel(databaseId, 0);
        }
	}

	/// <summary>
	/// Decrements the standing count, never below 0. An id that was never created is recorded with
	/// a count of 0 rather than ignored.
	/// </summary>
	public void OnRemoveBuilding(string databaseId)
	{
		if(m_BuildingCounts.ContainsKey(databaseId) == true)
		{
			// Mathf.Max clamps the count, so removing more buildings than were created leaves 0
			// instead of a negative number.
			m_BuildingCounts[databaseId] = Mathf.Max(m_BuildingCounts[databaseId] - 1, 0);
			
			//Peak levels need to work again
			if(m_BuildingCounts[databaseId] == 0)
			{
				// Once no building of this type is left, the peak is reset so level prerequisites
				// that depend on it fail again until it is rebuilt and re-upgraded.
				m_BuildingPeakLevels[databaseId] = 0;
			}
		}
		else
		{
			// Recording 0 here makes HasBuildingReachedCap go on to the limit checks for this id
			// instead of returning early on a missing key.
			m_BuildingCounts.Add(databaseId,0);
		}
	}
	
	/// <summary>
	/// Keeps the highest level ever reported. For example, with a stored peak of 3, reporting 2
	/// leaves 3 and reporting 5 stores 5. An unknown id simply takes the reported level.
	/// </summary>
	public void OnBuildingSetLevel(string databaseId,int level)
	{
		if(m_BuildingPeakLevels.ContainsKey(databaseId) == true)
		{
			// Lower values are dropped, so a building that loses levels does not lower the peak;
			// only OnRemoveBuilding resets it.
			if(level > m_BuildingPeakLevels[databaseId])
			{
				m_BuildingPeakLevels[databaseId] = level;
			}
			//ignore non peak values
		}
		else
		{
			m_BuildingPeakLevels.Add(databaseId,level);
		}
	}

	/// <summary>
	/// Returns 0 for an id with no entry, the same as a type whose peak is level 0.
	/// </summary>
	public int GetBuildingPeakLevel(string buildingId)
	{
		if(m_BuildingPeakLevels.ContainsKey(buildingId) == true)
		{
			return m_BuildingPeakLevels[buildingId];
		}
		return 0;
	}

	/// <summary>
	/// Returns 0 for an id never created, so callers cannot tell "never built" from "all removed".
	/// </summary>
	public int GetBuildingCount(string buildingId)
	{
		if(m_BuildingCounts.ContainsKey(buildingId) == true)
		{
			return m_BuildingCounts[buildingId];
		}
		return 0;
	}

	#endregion

	/// <summary>
	/// Runs the cap, prerequisite and resource checks in that order and returns false at the first
	/// one that fails. The passed PreReqFailure must be an existing object because the checks call
	/// SetReason on it, which also builds the localized explanation.
	/// </summary>
	public bool IsBuildingAvailbleForPurchase(EconomyLevelData levelData, ref PreReqFailure reason)
	{
		// Null level data is rejected at once unless the free build menu cheat is on. With that
		// cheat, null continues into the checks, where HasBuildingReachedCap still reports a cap
		// unless CAN_BUILD_ANYTHING is also set.
		if(GameCheats.BUILD_MENU_IS_FREE == false && levelData == null)
		{
			return false;
		}
		
		// The cap is tested first, so a capped building reports a cap reason even when its
		// prerequisites or resources are also missing.
		if(HasBuildingReachedCap(levelData, ref reason))
			return false;
			
		if(!HasBuildingMetPrerequisites(levelData, ref reason))
			return false;
			
		if(!HasPlayerGotEnoughResources(levelData, ref reason))
			return false;

		return true;
	}
    /// <summary>
    /// Same three checks in the same order, but the failure is written as a bare enum value with no
    /// explanation text. If levelData is null and it is rejected here, reason is left unchanged, so
    /// a caller that starts from eNone still sees eNone.
    /// </summary>
    public bool IsBuildingAvailbleForPurchase(EconomyLevelData levelData, ref PreReqFailure.Reason reason) {
        if(GameCheats.BUILD_MENU_IS_FREE == false && levelData == null) {
            return false;
        }
		
        if(HasBuildingReachedCap(levelData, ref reason)) {
            return false;
        }
			
        if(!HasBuildingMetPrerequisites(levelData, ref reason)) {
            return false;
        }
			
        if(!HasPlayerGotEnoughResources(levelData, ref reason)) {
            return false;
        }

        return true;
    }

  
    /// <summary>
    /// Checks, in order, the player's XP level, a required building and its peak level, and a
    /// required tool. It fails on the first unmet one and sets that reason through SetReason.
    /// CAN_BUILD_ANYTHING makes every building pass, null included.
    /// </summary>
    public bool HasBuildingMetPrerequisites(EconomyLevelData levelData, ref PreReqFailure reason){
            //Return Instantly if Cheat is on
        if (GameCheats.CAN_BUILD_ANYTHING) {
            return true;
        }

        if(levelData == null)
        {
            return false;
        }
		
        // Check Level Pre Requirement
        int xpUnlockLevel = levelData.m_PreReqLevel;
        // Compared against the truncated XP level, so for example a prerequisite of 5 fails while
        // the player is at 4.9.
        int playerXpLevel = Jet.Singleton<Economy>.Instance().XpLevelTruncated;
		
        if(xpUnlockLevel > playerXpLevel) {
            reason.SetReason (PreReqFailure.Reason.eNotEnoughXp, levelData);
            return false;
        }
		
        // Check Building Prerequirement
        string buildingRequirament = levelData.m_PreReqBuilding;//e.g."StoryHut"
        int buildingLevelRequirement = levelData.m_PreReqBuildingLevel;//e.g.20
		
        if(!string.IsNullOrEmpty (buildingRequirament))
        {
            // Fails when the required building was never recorded, when none is standing, or when
            // its peak is below the required level. Evaluation short-circuits, so the peak
            // dictionary is indexed only for an id whose count is nonzero.
            if(m_BuildingCounts.ContainsKey(buildingRequirament) == false ||
                m_BuildingCounts[buildingRequirament] == 0 ||
                m_BuildingPeakLevels[buildingRequirament] < buildingLevelRequirement)
            {
                reason.SetReason (PreReqFailure.Reason.eBuildingMissing, levelData);
                return false;
            }
        }
		
        // Check Tool PreRequirement
        string toolRequirement = levelData.m_PreReqTool;
		
        // An empty tool id means no tool is needed. Otherwise the player must hold at least one of
        // that resource in the economy.
        if(!string.IsNullOrEmpty(toolRequirement) &&
            !Jet.Singleton<Economy>.Instance().HasResources(toolRequirement,1))
        {
            reason.SetReason (PreReqFailure.Reason.eToolMissing, levelData);
            return false;
        }
		
        return true;
    }
    /// <summary>
    /// Same checks and order as the overload above, but it writes only the enum value to reason and
    /// builds no explanation text.
    /// </summary>
    public bool HasBuildingMetPrerequisites(EconomyLevelData levelData, ref PreReqFailure.Reason reason){
        //Return Instantly if Cheat is on
        if (GameCheats.CAN_BUILD_ANYTHING) {
            return true;
        }

        if (levelData == null) {
            return false;
        }
        // Check Level Pre Requirement
        int xpUnlockLevel = levelData.m_PreReqLevel;
        int playerXpLevel = Jet.Singleton<Economy>.Instance().XpLevelTruncated;
        if (xpUnlockLevel > playerXpLevel) {
            reason = PreReqFailure.Reason.eNotEnoughXp;
            return false;
        }
        // Check Building Prerequirement
        string buildingRequirament = levelData.m_PreReqBuilding;//e.g."StoryHut"
        int buildingLevelRequirement = levelData.m_PreReqBuildingLevel;//e.g.20

        if (!string.IsNullOrEmpty(buildingRequirament)) {
            if (m_BuildingCounts.ContainsKey(buildingRequirament) == false ||
                m_BuildingCounts[buildingRequirament] == 0 ||
                m_BuildingPeakLevels[buildingRequirament] < buildingLevelRequirement) {
                reason = PreReqFailure.Reason.eBuildingMissing;
                return false;
            }
        }
        // Check Tool PreRequirement
        string toolRequirement = levelData.m_PreReqTool;

        if (!string.IsNullOrEmpty(toolRequirement) &&
            !Jet.Singleton<Economy>.Instance().HasResources(toolRequirement,1)){
            reason = PreReqFailure.Reason.eToolMissing;
            return false;
        }

        return true;
    }
	/// <summary>
	/// Returns true when another building of this type would exceed a limit, checking the hard cap,
	/// then the XP cap, then the campfire cap, and recording the first that applies. Null level
	/// data counts as capped unless CAN_BUILD_ANYTHING is set.
	/// </summary>
	public bool HasBuildingReachedCap(EconomyLevelData levelData, ref PreReqFailure reason)
	{
		//Return Instantly if Cheat is on
		if (GameCheats.CAN_BUILD_ANYTHING) 
		{
			return false;
		}
		// Null is treated as capped, the opposite of the prerequisite check, so
		// IsBuildingAvailbleForPurchase rejects null here when it got past its own null test.
		if(levelData == null)
		{
			return true;
		}
		
		// An id not in the count dictionary has never been placed, so no limit is applied to it.
		// An id whose count fell to 0 does have a key and still goes through the limits below.
		if(m_BuildingCounts.ContainsKey(levelData.m_Id) == false)
		{
			return false; //You can build a Campfire, its not been built before tho
		}	
		
		int currentCount = GetBuildingCount(levelData.m_Id);
		
		{
		// Check if the building has a hard limit on the
		int hardLimit = GetHardBuildLimit(levelData);
		// A hard limit of 0 or less means no limit. For example, a limit of 2 with 2 standing is
		// capped.
		if(hardLimit > 0 && hardLimit <= currentCount)
		{
			reason.SetReason(PreReqFailure.Reason.eHardCapped, levelData);
			return true;
		}
		
		// Check XP based cap
		int xpLimit = GetXPBuildLimit(levelData.m_Id,Jet.Singleton<Economy>.Instance().XpLevelTruncated);
		// GetXPBuildLimit returns -1 when the XP table has no value, and the check also skips 0,
		// so only a positive limit applies at the player's current truncated level.
		if(xpLimit > 0 && xpLimit <= currentCount)
		{
			reason.SetReason(PreReqFailure.Reason.eXPLevelCapped, levelData);
			return true;
		}
		
		
		int campFireCap = GetCampFireBuildLimit(levelData);
		// Unlike the two limits above, a campfire cap of 0 applies, so a building whose table
		// gives 0 for the current campfire level is capped once its key exists.
		if(campFireCap > -1 && campFireCap <= currentCount)
		{
			reason.SetReason(PreReqFailure.Reason.eCampFireCapped, levelData);
			return true;
		}
		}
		
		return false;
	}
    /// <summary>
    /// Same cap checks and order as the overload above, writing only the enum value and no
    /// explanation.
    /// </summary>
    public bool HasBuildingReachedCap(EconomyLevelData levelData, ref PreReqFailure.Reason reason) {
        //Return Instantly if Cheat is on
        if (GameCheats.CAN_BUILD_ANYTHING) {
            return false;
        }
        if (levelData == null) {
            return true;
        }

        if (!m_BuildingCounts.ContainsKey(levelData.m_Id)) {
            return false; //You can build a Campfire, its not been built before tho
        }	

        int currentCount = GetBuildingCount(levelData.m_Id);

        {
            // Check if the building has a hard limit on the
            int hardLimit = GetHardBuildLimit(levelData);
            if (hardLimit > 0 && hardLimit <= currentCount) {
                reason = PreReqFailure.Reason.eHardCapped;
                return true;
            }

            // Check XP based cap
            int xpLimit = GetXPBuildLimit(levelData.m_Id, Jet.Singleton<Economy>.Instance().XpLevelTruncated);
            if (xpLimit > 0 && xpLimit <= currentCount) {
                reason = PreReqFailure.Reason.eXPLevelCapped;
                return true;
            }


            int campFireCap = GetCampFireBuildLimit(levelData);
            if (campFireCap > -1 && campFireCap <= currentCount) {
                reason = PreReqFailure.Reason.eCampFireCapped;
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Returns true straight away with the free build menu cheat. Otherwise it builds the cost for
    /// this level and asks the economy whether the player holds all of it. A shortfall is reported
    /// as eNotEnoughResource, with text naming one missing item.
    /// </summary>
    public bool HasPlayerGotEnoughResources(EconomyLevelData levelData, ref PreReqFailure reason)
    {
        if(GameCheats.BUILD_MENU_IS_FREE == true)
        {
            return true;
        }
        if(levelData == null)
        {
            return false;
        }

        // The bundle is filled from the level's cost data before the economy compares it with the
        // player's holdings.
        ResourceBundle resourceBundle = new ResourceBundle();
        if(GameCheats.BUILD_MENU_IS_FREE == false)
        {
            resourceBundle.PopulateFromEconomy(levelData,true);
        }

        if(!Jet.Singleton<Economy>.Instance().HasResources(resourceBundle))
        {
            reason.SetReason(PreReqFailure.Reason.eNotEnoughResource, levelData);
            return false;
        }

        return true;
    }
    /// <summary>
    /// Enum-only variant. It asks the economy directly through HasResourcesToBuy with the level
    /// data instead of building a ResourceBundle first.
    /// </summary>
    public bool HasPlayerGotEnoughResources(EconomyLevelData levelData, ref PreReqFailure.Reason reason) {
        if (GameCheats.BUILD_MENU_IS_FREE == true) {
            return true;
        }
        if (levelData == null) {
            return false;
        }

        if(GameCheats.BUILD_MENU_IS_FREE == true) {
            return true;
        }

        // On failure only the reason is set; no missing item is picked out here.
        if (!Jet.Singleton<Economy>.Instance().HasResourcesToBuy(levelData, true)) {
            reason = PreReqFailure.Reason.eNotEnoughResource;
            return false;
        }

        return true;
    }

    #region Destroy on Launch
    /// <summary>
    /// Looks up the player's XP level row in the experience CSV and reads the column named after
    /// the building id. A numeric cell gives the number of that building allowed at that XP level.
    /// </summary>
    public int GetXPBuildLimit(string buildingID, int level) {
        // figures out how this building should be restricted as a function of
        // player xp (for example level 3 of this buildings needs xp level
        // 100 of course)

        CSVDatabase.CSVRow levelRow = ExperienceDatabase.Instance().GetRawXPData(level);
        CSVDatabase.CSVValue cell = levelRow.GetValue(buildingID);

        // The cell must exist and hold a valid number; otherwise there is no XP-based limit for
        // this building at this level.
        if ( cell != null && cell.m_NumberValueValid) {
            // there is a limit and its set
            return (int)cell.m_NumberValue;
        }

        // -1 is the "no limit" marker, and the cap check filters it out with its greater-than-zero
        // test.
        return -1;
    }

    /// <summary>
    /// Returns the level data's own hard cap when it is positive. Otherwise it falls back to the
    /// larger of the last campfire cap in the table and the XP limit at the highest XP level that
    /// has data. Null gives 0, which the cap check treats as no limit.
    /// </summary>
    public int GetHardBuildLimit(EconomyLevelData levelData) {
        if (levelData == null) {
            return 0;
        }

        int level = levelData.m_HardCap;

        if (level > 0) {
            return level;
        }
        else {
            // if the hard cap is not set take the larger of the CampFire 100000
            // limit and the biggest XP for that building

            // lets cap a high xp level

            int campFirecap = levelData.m_FireLevelCap[levelData.m_FireLevelCap.Length - 1];
            // Uses the highest XP level with data so the fallback reflects the largest XP
            // allowance, and -1 from a missing cell loses to the campfire value in the Max below.
            int xpLimit = GetXPBuildLimit(levelData.m_Id, ExperienceDatabase.Instance().GetMaxLevelWithData());
			
            // For example, a last campfire cap of 4 and an XP limit of 6 give a fallback hard
            // limit of 6.
            return Mathf.Max(campFirecap, xpLimit);
        }
    }

    /// <summary>
    /// Picks the allowed count for the current campfire level from m_FireLevelCap, clamped to the
    /// table, then lowers it to a positive hard cap if that is smaller. Null level data gives 0.
    /// </summary>
    public int GetCampFireBuildLimit(EconomyLevelData levelData) {
        if (levelData == null) {
            return 0;
        }

        // Check how many of this building are allowed to be "built" currently, hard cap and campfire cap dependent

        int campFireLevel = 0;

        // With no campfire instance the level stays 0, so the first table entry is used.
        if (CampFire.GetInstance () != null) {
            campFireLevel = CampFire.GetInstance ().GetLevel ();
        }

        int hardCap = levelData.m_HardCap;

        if (campFireLevel < 0) {
            campFireLevel = 0;
        }

        int campFireCap = 1;
        // Levels past the end of the table reuse the last entry. For example, with caps {1,2,4}
        // and campfire level 5 the result is 4, and level 1 gives 2.
        if(campFireLevel < levelData.m_FireLevelCap.Length) {
            campFireCap = levelData.m_FireLevelCap[campFireLevel];
        }
        else if(campFireLevel >= levelData.m_FireLevelCap.Length) {
            campFireCap = levelData.m_FireLevelCap[levelData.m_FireLevelCap.Length - 1];
        }

        // Hard cap cannot go higher than campfire cap
        if (hardCap > 0 && hardCap < campFireCap) {
            // A positive hard cap wins when it is smaller. For example, a table value of 4 with
            // m_HardCap 3 returns 3.
            campFireCap = hardCap;
        }

        return campFireCap;
    }
    #endregion Destroy on Launch

    #region Resource Hint Pop Ups
    /// <summary>
    /// Builds a hint popup for a building type and queues it. It always has an OK option and adds a
    /// GoTo option only when the build menu lists this id. The delegates run later, when the player
    /// picks the option, and read the building from the popup data.
    /// </summary>
    public void ShowBuildingSourcePopup(string buildingID, int level = 1) {
        MenuLayerGenericPopup.PopupData popupData = new MenuLayerGenericPopup.PopupData();

        popupData.m_Title = buildingID;
        popupData.m_Message = DictionaryManager.Instance().GetDictionary().GetPhrase("BuildMenuQuestHint");
        popupData.AddOption("OK", null, "SVG/PNG/Lozenge_Button.png");

        var buildingList = GameWorld.GetInstance().GetAllBuildingsOfType(buildingID);

        Building b = null;
        // There is no break, so when several buildings of this type are building or upgrading
        // towards the given level, the last match in the list is kept.
        for(int i = 0; i < buildingList.Count; i++) {
            if(buildingList[i].IsInBuildOrUpgradeState() && buildingList[i].GetBuildTargetLevel() == level) {
                b = buildingList[i];
            }
        }

        popupData.m_Building = b;

        MenuLayerHUDBuildMenu buildMenu = MenuLayerHUDBuildMenu.GetInstance();
        // With a matching building in progress, GoTo selects it in the world. Otherwise GoTo opens
        // the HUD build menu with this item hinted.
        if(buildMenu.DoesItemExist(buildingID)) {
            if(b != null) {
                popupData.AddOption("GoTo", delegate(MenuLayerGenericPopup.PopupData _popupData) {
                    GameWorld.GetInstance().SelectBuilding(_popupData.m_Building, true);
                }, "Lozenge_ButtonGreen.png");
            }
            else {
                // The selection is cleared and the HUD menu is started first, because the hint is
                // applied through the HUD build menu instance before it is shown.
                popupData.AddOption("GoTo", delegate(MenuLayerGenericPopup.PopupData _popupData) {

                    GameWorld.GetInstance().CancelCurrentSelection();
                    if(MenuRoot.Instance().GetCurrentMenuName() != "HUD") {
                        MenuRoot.Instance().StartMenu("HUD",false);
                    }
                    MenuLayerHUDBuildMenu.GetInstance().SetHintMenuItem(buildingID);
                    MenuLayerHUDBuildMenu.ShowOnEnter();
                }, "Lozenge_ButtonGreen.png");
            }
        }

        MenuLayerGenericPopup.QueuePopup(popupData);
    }

    /// <summary>
    /// Queues a popup that points the player to a "Shelter1" building for getting people. GoTo
    /// selects the chosen shelter and starts the "GetPeople" menu; if none exists, GoTo falls back
    /// to the build menu hint when that item exists.
    /// </summary>
    public void ShowPeopleSourcePopup() {
        Economy.ResourceSource resourceSource = new Economy.ResourceSource();
        resourceSource.m_CraftAtBuilding = "Shelter1";

        MenuLayerGenericPopup.PopupData popupData = new MenuLayerGenericPopup.PopupData();

        popupData.m_Title = "People";

        string buildingName = DictionaryManager.GetPhraseFromDefultDictionary("Shelter1");
        popupData.m_Message = DictionaryManager.Instance().GetDictionary().GetPhrase("ResourceSourcePeople");
        popupData.AddOption("OK", null, "SVG/PNG/Lozenge_Button.png");

        string building = "Shelter1"; 
        if(string.IsNullOrEmpty(building) == false) {
            var buildingList = GameWorld.GetInstance().GetAllBuildingsOfType(building);

            Building b = null;
            // Keeps the first shelter as a fallback but prefers the first one that is neither
            // building nor upgrading and has no action in progress, stopping at that one.
            for(int i = 0; i < buildingList.Count; i++) {
                Building current = buildingList[i];
                if(b == null) {
                    b = current;
                }

                // An idle building is preferred so the menu opened by GoTo applies to a shelter
                // that can take a new action.
                if(!current.IsInBuildOrUpgradeState() && !current.HasInProgressAction()) {
                    b = current;
                    break;
                }
            }

            if(b != null) {
                popupData.m_Building = b;

                // The delegate checks m_Building again because it runs later, when the player
                // picks the option.
                popupData.AddOption("GoTo", delegate(MenuLayerGenericPopup.PopupData _popupData) {
                    if(_popupData.m_Building != null) {
                        GameWorld.GetInstance().SelectBuilding(_popupData.m_Building, false);
                        MenuRoot.Instance().StartMenu("GetPeople",false);
                    }
                }, "Lozenge_ButtonGreen.png");
            }
            else {
                MenuLayerHUDBuildMenu buildMenu = MenuLayerHUDBuildMenu.GetInstance();

             
                if(buildMenu.DoesItemExist(building)) {
                    popupData.AddOption("GoTo", delegate(MenuLayerGenericPopup.PopupData _popupData) {

                        GameWorld.GetInstance().CancelCurrentSelection();
                        if(MenuRoot.Instance().GetCurrentMenuName() != "HUD") {
                            MenuRoot.Instance().StartMenu("HUD",false);
                        }
                        MenuLayerHUDBuildMenu.GetInstance().SetHintMenuItem(building);
                        MenuLayerHUDBuildMenu.ShowOnEnter();
                    }, "Lozenge_ButtonGreen.png");
                }
            }
        }
		
        MenuLayerGenericPopup.QueuePopup(popupData);
    }

    /// <summary>
    /// Queues a popup explaining where a resource comes from. The message is chosen from the
    /// economy's source data once the player's truncated XP level has reached the resource's intro
    /// level; before that, it says which level introduces it.
    /// </summary>
    public void ShowResourceSourcePopup(string resourceID) {
        Economy.ResourceSource resourceSource = Jet.Singleton<Economy>.Instance().GetResourceSource(resourceID);
        int level = Jet.Singleton<Economy>.Instance().XpLevelTruncated;
        int introLevel = Jet.Singleton<Economy>.Instance().GetResourceIntroducedAtLevel(resourceID);
        string introLevelText = introLevel.ToString();

        MenuLayerGenericPopup.PopupData popupData = new MenuLayerGenericPopup.PopupData();

        popupData.m_Title = resourceID;

        // An intro level below 1 is shown as "?" in the level-up message.
        if(introLevel < 1) {
            introLevelText = "?";
        }

        string building = string.Empty;	

        // Source types are tried in order: craft, scavenge, harvest, then level-up reward. Only
        // craft and harvest set a building, so only those can produce a GoTo option.
        if(resourceSource != null && Jet.Singleton<Economy>.Instance().XpLevelTruncated >= introLevel) {
            if(resourceSource.m_CraftAtBuilding != null && resourceSource.m_CraftAtBuilding.Length > 0) {
                building = resourceSource.m_CraftAtBuilding;
                string buildingName = DictionaryManager.GetPhraseFromDefultDictionary(resourceSource.m_CraftAtBuilding);
                popupData.m_Message = string.Format(DictionaryManager.Instance().GetDictionary().GetPhrase("ResourceSourceCraft"), buildingName);
            }
            else if(resourceSource.m_ScavengeFromBuilding != null && resourceSource.m_ScavengeFromBuilding.Length > 0) {
                // Scavenge leaves building empty, so this popup gets only the OK option.
                popupData.m_Message = DictionaryManager.Instance().GetDictionary().GetPhrase("ResourceSourceScavenge");
            }
            else if(resourceSource.m_HarvestFromBuilding != null && resourceSource.m_HarvestFromBuilding.Length > 0) {
                building = resourceSource.m_HarvestFromBuilding;
                string buildingName = DictionaryManager.GetPhraseFromDefultDictionary(resourceSource.m_HarvestFromBuilding);
                popupData.m_Message =string.Format(DictionaryManager.Instance().GetDictionary().GetPhrase("ResourceSourceHarvest"), buildingName);
            }
            else if(resourceSource.m_LevelUpRewardAt.Count > 0) {
                popupData.m_Message = string.Format(DictionaryManager.Instance().GetDictionary().GetPhrase("ResourceSourceLevelUp"), introLevelText);
            }
			
            else {
                popupData.m_Message =(string.Format(DictionaryManager.Instance().GetDictionary().GetPhrase("ResourceSourceLevelUp"), introLevelText));
            }
        }
        else {
            popupData.m_Message = string.Format(DictionaryManager.Instance().GetDictionary().GetPhrase("ResourceSourceLevelUp"), introLevelText);
        }

        popupData.AddOption("OK", null, "SVG/PNG/Lozenge_Button.png");
		
        popupData.m_ResourceID = resourceID;
        // Uses the same building choice as the people popup: the first idle building of the type,
        // otherwise the first in the list.
        if(string.IsNullOrEmpty(building) == false) {
            var buildingList = GameWorld.GetInstance().GetAllBuildingsOfType(building);

            Building b = null;
            for(int i = 0; i < buildingList.Count; i++) {
                Building current = buildingList[i];
                if(b == null) {
                    b = current;
                }

                if(!current.IsInBuildOrUpgradeState() && !current.HasInProgressAction()) {
                    b = current;
                    break;
                }
            }

            if(b != null) {
                popupData.m_Building = b;

                popupData.AddOption("GoTo", delegate(MenuLayerGenericPopup.PopupData _popupData) {
                    if(_popupData.m_Building != null) {
                        GameWorld.GetInstance().SelectBuilding(_popupData.m_Building, true);
                        // After selecting the building, the crafting HUD is told which resource to
                        // hint.
                        MenuLayerHUDCrafting.SetHintMenuItem(resourceID);
                    }
                }, "Lozenge_ButtonGreen.png");
            }
            else {
                MenuLayerHUDBuildMenu buildMenu = MenuLayerHUDBuildMenu.GetInstance();
                if(buildMenu.DoesItemExist(building)) {
                    popupData.AddOption("GoTo", delegate(MenuLayerGenericPopup.PopupData _popupData) {

                        GameWorld.GetInstance().CancelCurrentSelection();
                        if(MenuRoot.Instance().GetCurrentMenuName() != "HUD") {
                            MenuRoot.Instance().StartMenu("HUD",false);
                        }
                        MenuLayerHUDBuildMenu.GetInstance().SetHintMenuItem(building);
                        MenuLayerHUDBuildMenu.ShowOnEnter();
                    }, "Lozenge_ButtonGreen.png");
                }
            }
        }
		
        MenuLayerGenericPopup.QueuePopup(popupData);
    }
    #endregion Resource Hint Pop Ups
    /// <summary>
    /// True only when the OBEY_SOFT_CAP cheat flag is set and the unlock level is above 100. The
    /// upgrade checks use it to force eCannotBuildYet.
    /// </summary>
    public bool IsTechSoftCapped(int unlockedAtLevel) {
        return (GameCheats.OBEY_SOFT_CAP && unlockedAtLevel > 100);
    }

    #region

    /// <summary>
    /// Returns the XP prerequisite of the level after the current peak. It is read from level data,
    /// not worked out from XP.
    /// </summary>
    public int GetXPLevelOfNextUpgrade(string databaseID)
    {
        // so this gets based on pre-req level not global floor(XP) level
        // will match because these numbers correlate

        int currentBuildingLevel = Instance().GetBuildingPeakLevel(databaseID);

        EconomyLevelData nextLevelData = EconomyDatabase.Instance().GetEntry(databaseID, currentBuildingLevel+1);

        if(nextLevelData != null) {
            return nextLevelData.m_PreReqLevel;
        }

        // int.MaxValue means there is no further level, so any comparison with the player's level
        // treats the upgrade as never reached.
        return int.MaxValue; 
    }

    /// <summary>
    /// Works out a build menu state for a building type using only enum reasons, with no text. The
    /// variable nextLevelData holds the entry at the current peak level and currentLevelData holds
    /// the entry at peak plus one. The purchase check runs on the former, and the full-upgrade test
    /// uses the latter.
    /// </summary>
    public TechTree.UpgradePotential.Availability GetUpgradeAvailability(string databaseID) {
        TechTree.UpgradePotential.Availability retAvailablilty = TechTree.UpgradePotential.Availability.eAvailableToBuild;

        int currentBuildingLevel = Instance().GetBuildingPeakLevel(databaseID);
        int buildingCount = Instance().GetBuildingCount(databaseID);

        // The purchase check runs against the peak-level entry, so for a type with a count above
        // zero it mostly reports a cap reason. The hard-cap branch below then decides whether the
        // peak-plus-one entry can be reached.
        EconomyLevelData nextLevelData = EconomyDatabase.Instance().GetEntry(databaseID, currentBuildingLevel);
        EconomyLevelData currentLevelData = EconomyDatabase.Instance().GetEntry(databaseID, currentBuildingLevel + 1);


        PreReqFailure.Reason preReqFailureReason = PreReqFailure.Reason.eNone;


        // The reason starts as eNone and is left at eNone when the check rejects null level data
        // without setting a reason.
        bool buildingAvailableForPurchase = Instance().IsBuildingAvailbleForPurchase(nextLevelData, ref preReqFailureReason);

        bool canBePlacedByPlayer = GameCheats.CAN_BUILD_ANYTHING ||
            (nextLevelData != null && nextLevelData.m_CanBePlacedByPlayer) ||
            (databaseID == "Store");

        int campFireLimit = Instance().GetCampFireBuildLimit(nextLevelData);

        // A building that is short only of resources is still reported as available, so the menu
        // can offer it to the player.
        if(buildingAvailableForPurchase || preReqFailureReason == PreReqFailure.Reason.eNotEnoughResource) 
        {
            //CASE1: Building Available to build (is or will soon be)
            //potentially make the player more aware
            return TechTree.UpgradePotential.Availability.eAvailableToBuild;
        }
        else if( currentLevelData == null) 
        {
            //CASE2: Building is FullyUpgraded
            return TechTree.UpgradePotential.Availability.eFullyUpgraded;
        }
        else if(preReqFailureReason == PreReqFailure.Reason.eHardCapped) 
        {
            //Count >= than the max allowed to be built
            {
                // In the hard-capped case the next level's XP prerequisite decides between "can
                // upgrade" and "level locked". Later checks can still override the can-upgrade
                // result.
                if(currentLevelData.m_PreReqLevel <= Jet.Singleton<Economy>.Instance().XpLevelTruncated) 
                {
                    retAvailablilty = TechTree.UpgradePotential.Availability.eBuiltAndCanUpgrade;
                }
                else 
                {
                    return TechTree.UpgradePotential.Availability.eBuiltAndUpgradeLevelLocked;
                }

                // Only the building FindBuildingByID returns is examined. Its own level plus one
                // is looked up, so an upgrade blocked by another building's prerequisite shows as
                // building-locked.
                Building building = GameWorld.GetInstance().FindBuildingByID(databaseID);
                // This call overwrites preReqFailureReason, which is not read again afterwards in
                // this branch.
                if(building != null && !TechTree.Instance().HasBuildingMetPrerequisites(EconomyDatabase.Instance().GetEntry(currentLevelData.m_Id, building.GetLevel()+1), ref preReqFailureReason))
                {
                    return TechTree.UpgradePotential.Availability.eBuildAndUpgradeBuildingLocked;//"Upgrade Locked by other Building",
                }


                // Live build state overrides the result: upgrading or being built shows in
                // progress, and an upgrade waiting for harvest shows level locked.
                if(building != null && building.GetBuildState() == Building.BuildState.eBuildState_Upgrading)
                {
                    retAvailablilty = TechTree.UpgradePotential.Availability.eInProgress;
                }
                else if(building != null && building.GetBuildState() == Building.BuildState.eBuildState_UpgradeCompleteWaitingForHarvest)
                {
                    retAvailablilty = TechTree.UpgradePotential.Availability.eBuiltAndUpgradeLevelLocked;
                }
                else  if(building != null && (building.GetBuildState() == Building.BuildState.eBuildState_Building || building.GetBuildState() == Building.BuildState.eBuildState_BuildCompleteWaitingForHarvest))
                {
                    retAvailablilty = TechTree.UpgradePotential.Availability.eInProgress;
                }


                //Current Building _levelLevel 7 is Built
                if(TechTree.Instance().IsTechSoftCapped(currentLevelData.m_PreReqLevel) == true) 
                {
                    // The soft cap is applied last, so it overrides every state set above in this
                    // branch.
                    retAvailablilty = TechTree.UpgradePotential.Availability.eCannotBuildYet;
                }

                return retAvailablilty;
            }
        }
        else if(preReqFailureReason == PreReqFailure.Reason.eCampFireCapped 
            ||preReqFailureReason == PreReqFailure.Reason.eBuildingMissing
            ||preReqFailureReason == PreReqFailure.Reason.eXPLevelCapped
            ||preReqFailureReason == PreReqFailure.Reason.eNotEnoughXp 
            ||preReqFailureReason == PreReqFailure.Reason.eHardCapped) 
        {
            // Cap, missing-building and XP reasons lock the building. eToolMissing and eNone are
            // not listed and fall through to the final return.
            return TechTree.UpgradePotential.Availability.eCannotBuildYet;
        }

        // Reached for eToolMissing or eNone, which still show as available to build.
        return TechTree.UpgradePotential.Availability.eAvailableToBuild;
    }

    /// <summary>
    /// Returns how many build-menu actions are waiting for a building type. The result is how many
    /// more can be placed, or 1 when an upgrade is reachable and the building is idle, or 0.
    /// </summary>
    public int GetBuildMenuNotificationCount(string databaseID) {
        if(string.IsNullOrEmpty(databaseID)) {
            return 0;
        }

        int currentBuildingLevel = GetBuildingPeakLevel(databaseID);
        int buildingCount = GetBuildingCount(databaseID);

        EconomyLevelData currentLevelData = EconomyDatabase.Instance().GetEntry(databaseID, currentBuildingLevel);
        // The entry at the peak level must exist. A type with no data at its peak, which is 0
        // after the last one is removed, never gets a badge.
        if(currentLevelData == null) {
            return 0;
        }

        EconomyLevelData nextLevelData = EconomyDatabase.Instance().GetEntry(databaseID, currentBuildingLevel + 1);
        int campFireLimit = GetCampFireBuildLimit(currentLevelData);

        // Nothing is counted while the player's XP is below this level's prerequisite.
        if(currentLevelData.m_PreReqLevel > Jet.Singleton<Economy>.Instance().XpLevelTruncated) {
            return 0;
        }

        // With none standing, the badge is the full campfire allowance, provided the prerequisites
        // are met. For example, an allowance of 2 shows 2.
        if(buildingCount <= 0) {
            PreReqFailure.Reason reason = PreReqFailure.Reason.eNone;
            if(HasBuildingMetPrerequisites(currentLevelData, ref reason)) {
                return campFireLimit;
            }
            else {
                return 0;
            }
        }

        // When more than one is allowed, the badge is the remaining allowance. For example, an
        // allowance of 3 with 1 standing gives 2, and the upgrade check below is skipped.
        if(campFireLimit > 1) {
            return campFireLimit - buildingCount;
        }

        // With an allowance of 1 or less, the badge shows 1 only when the next level exists, its
        // XP prerequisite is met, and the building found is not building, upgrading or waiting for
        // harvest.
        if(nextLevelData != null && nextLevelData.m_PreReqLevel <= Jet.Singleton<Economy>.Instance().XpLevelTruncated) {
            Building building = GameWorld.GetInstance().FindBuildingByID(databaseID);
            if(building != null && building.GetBuildState() == Building.BuildState.eBuildState_Upgrading) {
                return 0;
            }
            else if(building != null && building.GetBuildState() == Building.BuildState.eBuildState_UpgradeCompleteWaitingForHarvest) {
                return 0;
            }
            else  if(building != null && (building.GetBuildState() == Building.BuildState.eBuildState_Building || building.GetBuildState() == Building.BuildState.eBuildState_BuildCompleteWaitingForHarvest)) {
                return 0;
            }
            
            // A missing building also reaches here, since every state check requires a non-null
            // building.
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Builds an UpgradePotential with a state and, when popuplateReasonStrings is true, a
    /// localized display string. The entry at the peak level is checked for purchase and the entry
    /// at peak plus one is used for upgrades. isDecoration only suppresses the "BuildingMaxed"
    /// text.
    /// </summary>
    public TechTree.UpgradePotential GetUpgradePotential(string databaseID, bool popuplateReasonStrings = true, bool isDecoration = false) {
        TechTree.UpgradePotential retUpgradePotential = new TechTree.UpgradePotential();

        int currentBuildingLevel = Instance().GetBuildingPeakLevel(databaseID);
        int buildingCount = Instance().GetBuildingCount(databaseID);

        EconomyLevelData currentLevelData = EconomyDatabase.Instance().GetEntry(databaseID, currentBuildingLevel);
        EconomyLevelData nextLevelData = EconomyDatabase.Instance().GetEntry(databaseID, currentBuildingLevel + 1);

        TechTree.PreReqFailure preReqFailure = new TechTree.PreReqFailure();
        // A new PreReqFailure is passed so SetReason can fill in both the reason and its
        // explanation text.
        bool buildingAvailableForPurchase = Instance().IsBuildingAvailbleForPurchase(currentLevelData, ref preReqFailure);

        bool canBePlacedByPlayer = GameCheats.CAN_BUILD_ANYTHING ||
			(currentLevelData != null && currentLevelData.m_CanBePlacedByPlayer) ||
            (databaseID == "Store");

        int campFireLimit = Instance().GetCampFireBuildLimit(currentLevelData);

        // Available, or short only of resources. The resource flag is false exactly when the
        // reason is eNotEnoughResource, so the caller can show the building but mark it as
        // unaffordable.
        if(buildingAvailableForPurchase || preReqFailure.GetReason() == TechTree.PreReqFailure.Reason.eNotEnoughResource) {
            //CASE1: Building Available to build (is or will soon be)
            //potentially make the player more aware
            retUpgradePotential.SetHasEnoughResource(preReqFailure.GetReason() != TechTree.PreReqFailure.Reason.eNotEnoughResource);
            if(popuplateReasonStrings) {
                retUpgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eAvailableToBuild, string.Empty);
            }
            else {
                retUpgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eAvailableToBuild);
            }
            return retUpgradePotential;
        }
        else if( nextLevelData == null) {
            //CASE2: Building is FullyUpgraded
            if(popuplateReasonStrings && isDecoration == false) {
                // No level after the peak exists, so the type is reported as fully upgraded
                // whatever else failed.
                retUpgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eFullyUpgraded, DictionaryManager.GetPhraseFromDefultDictionary("BuildingMaxed"));
            }
            else {
                retUpgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eFullyUpgraded);
            }
            return retUpgradePotential;
        }
        else if(preReqFailure.GetReason() == TechTree.PreReqFailure.Reason.eHardCapped) {
            //Count >= than the max allowed to be built
            {
                // When the hard cap is reached, the next level's XP prerequisite decides whether
                // an upgrade is possible. If not, the result is level locked and the method
                // returns with no display string.
                if(nextLevelData.m_PreReqLevel <= Jet.Singleton<Economy>.Instance().XpLevelTruncated) {
                    retUpgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eBuiltAndCanUpgrade);
                }
                else {
                    retUpgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eBuiltAndUpgradeLevelLocked);
                    return retUpgradePotential;
                }

                Building building = GameWorld.GetInstance().FindBuildingByID(databaseID);
                // This call reuses preReqFailure. If the upgrade prerequisites pass, SetReason is
                // not called and the object keeps the eHardCapped reason, whose explanation is
                // empty.
                if(building != null && !TechTree.Instance().HasBuildingMetPrerequisites(EconomyDatabase.Instance().GetEntry(nextLevelData.m_Id,building.GetLevel()+1), ref preReqFailure)) {
                    if(popuplateReasonStrings) {
                        retUpgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eBuildAndUpgradeBuildingLocked, preReqFailure.GetExplanation());
                    }
                    else {
                        retUpgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eBuildAndUpgradeBuildingLocked);
                    }
                    return retUpgradePotential;
                }


                // Live build state overrides the can-upgrade result with an in-progress or pending
                // state and its own localized text.
                if(building != null && building.GetBuildState() == Building.BuildState.eBuildState_Upgrading) {
                    if(popuplateReasonStrings) {
                        retUpgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eInProgress,DictionaryManager.GetPhraseFromDefultDictionary("UpgradeInProgress"));
                    }
                    else {
                        retUpgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eInProgress);
                    }
                }
                else if(building != null && building.GetBuildState() == Building.BuildState.eBuildState_UpgradeCompleteWaitingForHarvest) {
                    if(popuplateReasonStrings) {
                        retUpgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eBuiltAndUpgradeLevelLocked, DictionaryManager.GetPhraseFromDefultDictionary("UpgradePending"));
                    }
                    else {
                        retUpgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eBuiltAndUpgradeLevelLocked);
                    }
                }
                else  if(building != null && (building.GetBuildState() == Building.BuildState.eBuildState_Building || building.GetBuildState() == Building.BuildState.eBuildState_BuildCompleteWaitingForHarvest)) {
                    if(popuplateReasonStrings) {
                        retUpgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eInProgress, DictionaryManager.GetPhraseFromDefultDictionary("BuildInProgress"));
                    }
                    else {
                        retUpgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eInProgress);
                    }
                }


                //Get string Explanation on why next level should be locked because of player level
                if(TechTree.Instance().IsTechSoftCapped(nextLevelData.m_PreReqLevel) == true) {
                    if(popuplateReasonStrings) {
                        // The soft cap overrides any state above. The explanation is whatever
                        // preReqFailure last recorded, which is empty for the eHardCapped reason
                        // it normally still holds here.
                        retUpgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eCannotBuildYet, preReqFailure.GetExplanation());
                    }
                    else {
                        retUpgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eCannotBuildYet);
                    }
                }

                return retUpgradePotential;
            }
        }
        else if(preReqFailure.GetReason() == TechTree.PreReqFailure.Reason.eCampFireCapped 
            ||preReqFailure.GetReason() == TechTree.PreReqFailure.Reason.eBuildingMissing
            ||preReqFailure.GetReason() == TechTree.PreReqFailure.Reason.eXPLevelCapped
            ||preReqFailure.GetReason() == TechTree.PreReqFailure.Reason.eNotEnoughXp 
            ||preReqFailure.GetReason() == TechTree.PreReqFailure.Reason.eHardCapped) {
            //CASE3
            //Pettry Locks because Build Menu Cap

            if(popuplateReasonStrings) {
                // Cap, missing-building and XP failures lock the building and show the explanation
                // SetReason built.
                retUpgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eCannotBuildYet, preReqFailure.GetExplanation());
            }
            else {
                retUpgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eCannotBuildYet);
            }
            return retUpgradePotential;
        }

        //Building needs more resource
        retUpgradePotential.SetHasEnoughResource(buildingAvailableForPurchase);
        // Reached for eToolMissing or eNone. The flag set just above is false here, because an
        // available building returns in the first branch. The tool explanation becomes the display
        // string.
        if(popuplateReasonStrings) {
            retUpgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eAvailableToBuild, preReqFailure.GetExplanation());
        }
        else {
            retUpgradePotential.SetAvailability(TechTree.UpgradePotential.Availability.eAvailableToBuild);
        }
        return retUpgradePotential;

    }
    #endregion

    /// <summary>
    /// Holds why a purchase check failed, plus a localized explanation built when the reason is
    /// set. The check methods write into an instance passed by ref.
    /// </summary>
    public class PreReqFailure {
        /// <summary>
        /// The values are plain ints starting at 0 for eNone. They are compared directly in the
        /// availability methods, so the order of this list is not used in any calculation here.
        /// </summary>
        public enum Reason : int {
            eNone,
            eNoCampFire,
            eNotEnoughXp,
            eBuildingMissing,
            eToolMissing,
            eHardCapped,
            eCampFireCapped,
            eXPLevelCapped,
            eNotEnoughResource
        }

        /// <summary>
        /// Stays at its default, eNone, until SetReason is called.
        /// </summary>
        private PreReqFailure.Reason m_Reason;
        private string m_Explanantion = string.Empty;

        public PreReqFailure() {
        }

        public PreReqFailure.Reason GetReason() {
            return m_Reason;
        }

        /// <summary>
        /// Sets the reason and fills in the explanation from the dictionary, formatting in values
        /// from levelData. The XP, building, tool and resource cases dereference levelData, so it
        /// must be non-null for those reasons.
        /// </summary>
        public void SetReason(PreReqFailure.Reason reason, EconomyLevelData levelData) {
            m_Reason = reason;

            switch(m_Reason) {
            case PreReqFailure.Reason.eNone:
                m_Explanantion = string.Empty;
                break;
            case PreReqFailure.Reason.eNoCampFire:
                m_Explanantion = DictionaryManager.Instance().GetDictionary().GetPhrase("cantPlaceBuildingNoFire");
                break;
            case PreReqFailure.Reason.eNotEnoughXp:
                string xpExplanation = DictionaryManager.Instance().GetDictionary().GetPhrase("cantPlaceBuildingNotEnoughXP");
                m_Explanantion = string.Format(xpExplanation, levelData.m_PreReqLevel);
                break;
            case PreReqFailure.Reason.eBuildingMissing:
                string buildingName = DictionaryManager.Instance().GetDictionary().GetPhrase(levelData.m_PreReqBuilding);
                // The upgrade phrase is used when at least one building of this type already
                // stands, and the placement phrase otherwise. Both are formatted with the required
                // level first and the building name second.
                if(TechTree.Instance().GetBuildingCount(levelData.m_Id) > 0) {
                    string buildingExplanationIDUpgrade = DictionaryManager.Instance().GetDictionary().GetPhrase("cantUpgradeBuildingYouNeedToBuildA");
                    m_Explanantion = string.Format(buildingExplanationIDUpgrade, levelData.m_PreReqBuildingLevel, buildingName);
                }
                else {
                    string buildingExplanationID = DictionaryManager.Instance().GetDictionary().GetPhrase("cantPlaceBuildingYouNeedToBuildA");
                    m_Explanantion = string.Format(buildingExplanationID, levelData.m_PreReqBuildingLevel, buildingName);
                }
                break;
            case PreReqFailure.Reason.eToolMissing:
                string toolExplanationID = DictionaryManager.Instance().GetDictionary().GetPhrase("cantPlaceBuildingYouNeedToCraftA");
                string toolName = DictionaryManager.Instance().GetDictionary().GetPhrase(levelData.m_PreReqTool);

                m_Explanantion = string.Format(toolExplanationID, toolName);
                break;
            case PreReqFailure.Reason.eCampFireCapped:
                m_Explanantion = string.Empty;
                break;
            case PreReqFailure.Reason.eXPLevelCapped:
                m_Explanantion = DictionaryManager.Instance().GetDictionary().GetPhrase("cantPlaceBuildingMetXPCap");
                break;

            case PreReqFailure.Reason.eHardCapped:
                m_Explanantion = string.Empty;
                break;
            case PreReqFailure.Reason.eNotEnoughResource:
                // The cost is rebuilt here so one missing item can be named in the explanation.
                ResourceBundle resourceBundle = new ResourceBundle(levelData,true);
                string missingResource = string.Empty;

                bool found = false;
                if(!found) {
                    // People are checked before coins, and only one of the two is reported.
                    // Individual resources are looked at only when both are sufficient.
                    if(resourceBundle.m_People > GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount()) {
                        missingResource = "People";
                        found = true;
                    }
                    else if(resourceBundle.m_Coins > Jet.Singleton<Economy>.Instance().Coins) {
                        missingResource = "Coins";
                        found = true;
                    }
                }

                if(!found) {
                    // There is no break, so when several resources are short, the last one found
                    // in the dictionary's order is the one named.
                    foreach(KeyValuePair<string, int> pair in resourceBundle.m_Resources) {
                        if(pair.Value > Jet.Singleton<Economy>.Instance().GetResourceAmount(pair.Key)) {
                            missingResource = pair.Key;
                            found = true;
                        }
                    }
                }
                string expString = DictionaryManager.Instance().GetDictionary().GetPhrase("NotEnoughResources");
                m_Explanantion = string.Format(expString, missingResource);
                break;
            // Only a value outside the listed enum members, such as a cast integer, reaches here.
            default:
                Jet.Debug.LogWarning("Reason for Failure not implemented");
                m_Explanantion = "Explanation String Not Set";
                break;
            }
        }

        public string GetExplanation() {
            return m_Explanantion;
        }
    }

    /// <summary>
    /// Result object for GetUpgradePotential: an availability state, an optional display string and
    /// a resources flag. Callers read these back through the getters.
    /// </summary>
    public class UpgradePotential {
        public enum Availability : int {
            eAvailableToBuild,
            eBuiltAndCanUpgrade,
            eBuildAndUpgradeBuildingLocked,
            eBuiltAndUpgradeLevelLocked,
            eCannotBuildYet,
            eFullyUpgraded,
            eInProgress //An upgrade is taking place (given time for action to be set IsBusy())
        }

        private bool m_HasEnoughResources;
        /// <summary>
        /// A fresh object reads as eCannotBuildYet with an empty display string and the resources
        /// flag false until a setter runs.
        /// </summary>
        private TechTree.UpgradePotential.Availability m_State = TechTree.UpgradePotential.Availability.eCannotBuildYet;
        private string m_DisplayString = string.Empty;

        public UpgradePotential() {
        }

        /// <summary>
        /// Replaces both the state and the display string.
        /// </summary>
        public void SetAvailability(TechTree.UpgradePotential.Availability state, string displayString) {
            m_State = state;
            m_DisplayString = displayString;
        }

        /// <summary>
        /// Changes only the state, so any display string set earlier is kept.
        /// </summary>
        public void SetAvailability(TechTree.UpgradePotential.Availability state) {
            m_State = state;
        }

        public TechTree.UpgradePotential.Availability GetAvailability() {
            return m_State;
        }

        public string GetDisplayString()    {
            return m_DisplayString;
        }

        public void SetHasEnoughResource(bool set) {
            m_HasEnoughResources = set;
        }

        public bool GetHasEnoughResources() {
            return m_HasEnoughResources;
        }
    }
}
