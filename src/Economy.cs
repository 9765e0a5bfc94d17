using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using Jet.SVG;

/// <summary>
/// The player's wealth, saved with the world: coins, premium currency, XP and level, the resources
/// in the store and its capacity, the casino state and rewards still waiting to be handed out.
/// Costs go through SpendResources, which offers the exchange popup when anything is short.
/// </summary>
public class Economy : Jet.Singleton<Economy>
{
	/// <summary>
	/// Where a resource can be had, for the resource source popup. Empty strings and an empty list
	/// mean there is no such source.
	/// </summary>
	public class ResourceSource
	{
		public string m_CraftAtBuilding = string.Empty;
		public string m_HarvestFromBuilding = string.Empty;
		public string m_ScavengeFromBuilding = string.Empty;
		public List<int> m_LevelUpRewardAt = new List<int>();
	}

	// The page that holds MenuLayerHUDLevelUp.
	private const string LEVEL_UP_MENU = "LevelUp";

	// A resource with no harvest or recipe to time it is priced as a minute's work.
	private const int DEFAULT_SECONDS_PER_RESOURCE = 60;

	// Advert spins are timed from here until the first one, so the first is never on cool-down.
	private const int NO_CASINO_ADVERT_YET = -1000000;

	private int m_Coins = 0;
	private int m_Premium = 0;
	private int m_Xp = 0;
	private Dictionary<string, int> m_Resources = new Dictionary<string, int>();

	private int m_StoreCapacity = 0;

	/// <summary>
	/// The level whose level-up screen was shown last. Process shows one screen for each level
	/// above it, so levels gained while a menu is open are not missed.
	/// </summary>
	private int m_LevelUpShown = 1;

	private int m_UnclaimedPeopleRewards = 0;

	/// <summary>
	/// The game day this camp was started; offers are timed from it.
	/// </summary>
	private int m_FirstGameDay = 0;

	private Dictionary<string, int> m_ExtraIAPPercentFree = new Dictionary<string, int>();

	/// <summary>
	/// Product ids of store purchases that the store has confirmed, awarded by
	/// ProcessUnclaimedPurchases once the world is running.
	/// </summary>
	private List<string> m_UnclaimedPurchases = new List<string>();

	private Economy()
	{
	}

	// ---------------------------------------------------------------------------------------------
	// Currencies
	public int Coins
	{
		get { return m_Coins; }
		set { m_Coins = value; }
	}

	public int Premium
	{
		get { return m_Premium; }
		set { m_Premium = value; }
	}

	public int UnclaimedPeopleRewards
	{
		get { return m_UnclaimedPeopleRewards; }
		set { m_UnclaimedPeopleRewards = value; }
	}

	// ---------------------------------------------------------------------------------------------
	// Casino. The price resets each game day (MenuLayerCasino) and a free spin comes each day
	// (Casino).
	public int CasinoSpins { get; set; }
	public int CasinoSpinPremiumPrice { get; set; }
	public int GameDayLastCasinoSpin { get; set; }
	public int GameTimeLastCasinoSpinAdvert { get; set; }
	public int TotalCasinoSpinsUsed { get; set; }
	public int TotalCasinoHighValuePrizesWon { get; set; }
	public bool CasinoIsLowValueMode { get; set; }

	// ---------------------------------------------------------------------------------------------
	// XP and level. Level L starts at ExperienceDatabase's threshold for L; level 1 starts at its
	// first row and the last row is the top level.

	/// <summary>
	/// Setting XP does not show the level-up screen at once; Process does, when it is safe.
	/// </summary>
	public int Xp
	{
		get { return m_Xp; }
		set { m_Xp = value; }
	}

	public int XpLevelTruncated
	{
		get { return GetLevelForXp(m_Xp); }
	}

	/// <summary>
	/// The level plus the fraction of the way to the next one: 1200 XP between thresholds 1000 and
	/// 1500 of level 4 gives 4.4. At the top level it is the whole level.
	/// </summary>
	public float XpLevel
	{
		get
		{
			int level = XpLevelTruncated;
			int previous = XpForPreviousLevel;
			int next = XpForNextLevel;
			if (next <= previous)
			{
				return level;
			}
			return level + (float)(m_Xp - previous) / (float)(next - previous);
		}
	}

	/// <summary>
	/// XP at which the current level started.
	/// </summary>
	public int XpForPreviousLevel
	{
		get { return GetXpThreshold(XpLevelTruncated); }
	}

	/// <summary>
	/// XP at which the next level starts; the same as XpForPreviousLevel at the top level.
	/// </summary>
	public int XpForNextLevel
	{
		get { return GetXpThreshold(XpLevelTruncated + 1); }
	}

	public float GetXpForLevel(int level)
	{
		return GetXpThreshold(level);
	}

	private int GetMaxLevel()
	{
		return ExperienceDatabase.Instance().GetMaxLevelWithData() + 1;
	}

	private int GetXpThreshold(int level)
	{
		if (GetMaxLevel() < 1)
		{
			return 0;
		}
		return ExperienceDatabase.Instance().GetXpThreshold(Mathf.Clamp(level, 1, GetMaxLevel()));
	}

	private int GetLevelForXp(int xp)
	{
		int maxLevel = GetMaxLevel();
		int level = 1;
		while (level < maxLevel && xp >= ExperienceDatabase.Instance().GetXpThreshold(level + 1))
		{
			level++;
		}
		return level;
	}

	public void AwardXP(int amount)
	{
		Xp += amount;
	}

	/// <summary>
	/// The XP flies from the world position to the HUD and is added when it arrives.
	/// </summary>
	public void AwardXP(int amount, Vector3 worldPosition)
	{
		MenuLayerHUDProgressIndicators.TriggerXPFlyToHUD(worldPosition, amount);
	}

	/// <summary>
	/// XP for finishing a build or upgrade: the XP of the level being built.
	/// </summary>
	public int AwardXpForBuilding(Building building)
	{
		EconomyLevelData data = building.GetEconomyDataBuildTargetLevel();
		int xp = (data != null) ? (int)data.m_XP : 0;
		AwardXP(xp, building.transform.position);
		return xp;
	}

	/// <summary>
	/// One minute of work is worth one XP, and anything at least one.
	/// </summary>
	public int ConvertTimeToXP(int seconds)
	{
		return Mathf.Max(1, seconds / 60);
	}

	/// <summary>
	/// XP for bringing goods into the store: the resource's XPPercent of the amount, rounded up.
	/// </summary>
	private int GetXpForResource(string resourceID, int amount)
	{
		return Mathf.CeilToInt(amount * ResourceXPDatabase.Instance().GetMapping(resourceID) / 100.0f);
	}

	// ---------------------------------------------------------------------------------------------
	// Resources
	public int GetResourceAmount(string resourceID)
	{
		int amount = 0;
		if (!string.IsNullOrEmpty(resourceID))
		{
			m_Resources.TryGetValue(resourceID, out amount);
		}
		return amount;
	}

	public Dictionary<string, int> GetAllResources()
	{
		return m_Resources;
	}

	/// <summary>
	/// Amounts never drop below zero. showFloatAway floats the change over the camp fire, as when
	/// goods are handed in for a quest.
	/// </summary>
	public void ModifyResourceAmount(string resourceID, int amount, bool showFloatAway = false)
	{
		if (string.IsNullOrEmpty(resourceID))
		{
			return;
		}

		m_Resources[resourceID] = Mathf.Max(0, GetResourceAmount(resourceID) + amount);

		if (showFloatAway && CampFire.GetInstance() != null)
		{
			MenuLayerHUDProgressIndicators.ShowFloatAwayIcon(CampFire.GetInstance(), resourceID, amount);
		}
	}

	/// <summary>
	/// Raises the amount to at least the given one, so the tutorial can always afford its step.
	/// </summary>
	public void TopUpResource(string resourceID, int amount)
	{
		if (GetResourceAmount(resourceID) < amount)
		{
			m_Resources[resourceID] = amount;
		}
	}

	public void TopUpResources(CraftingData recipe)
	{
		ResourceBundle ingredients = new ResourceBundle(recipe);
		foreach (KeyValuePair<string, int> ingredient in ingredients.m_Resources)
		{
			TopUpResource(ingredient.Key, ingredient.Value);
		}
	}

	/// <summary>
	/// People in the bundle are compared with the free people; they are not taken, the caller
	/// allocates them.
	/// </summary>
	public bool HasResources(ResourceBundle bundle)
	{
		if (bundle.m_Coins > m_Coins || bundle.m_Premium > m_Premium)
		{
			return false;
		}
		if (bundle.m_People > 0 && bundle.m_People > GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount())
		{
			return false;
		}
		foreach (KeyValuePair<string, int> resource in bundle.m_Resources)
		{
			if (resource.Value > GetResourceAmount(resource.Key))
			{
				return false;
			}
		}
		return true;
	}

	public bool HasResources(string resourceID, int amount)
	{
		return GetResourceAmount(resourceID) >= amount;
	}

	public bool HasResourcesToBuy(EconomyLevelData data, bool includePeople)
	{
		return HasResources(new ResourceBundle(data, includePeople));
	}

	/// <summary>
	/// Takes the coins, premium and resources and calls onSuccess. When anything else is short,
	/// nothing is taken: the exchange popup offers the rest for premium and calls onSuccess after
	/// the exchange, or onCancel when closed. Short premium opens the IAP page instead.
	/// </summary>
	public void SpendResources(ResourceBundle bundle, ResourceBundle.SpendResourcesDelegate onSuccess, ResourceBundle.SpendResourcesDelegate onCancel = null)
	{
		if (HasResources(bundle))
		{
			m_Coins -= bundle.m_Coins;
			m_Premium -= bundle.m_Premium;
			foreach (KeyValuePair<string, int> resource in bundle.m_Resources)
			{
				ModifyResourceAmount(resource.Key, -resource.Value);
			}

			if (onSuccess != null)
			{
				onSuccess();
			}
			return;
		}

		if (bundle.m_Premium > m_Premium)
		{
			if (onCancel != null)
			{
				onCancel();
			}
			MenuRoot.Instance().StartMenu("IAP", false);
			return;
		}

		MenuLayerExchangePopup popup = MenuRoot.Instance().GetMenuLayer("MenuLayerExchangePopup") as MenuLayerExchangePopup;
		if (popup == null)
		{
			Jet.Debug.LogError("Economy: no MenuLayerExchangePopup layer");
			return;
		}
		popup.SetData(bundle, onSuccess, onCancel);
		MenuRoot.Instance().QueuePopup("MenuLayerExchangePopup");
	}

	/// <summary>
	/// Adds a bundle at once. People join through PeopleManager.ProcessUnclaimedPeople.
	/// showFloatAway is passed on to ModifyResourceAmount.
	/// </summary>
	public void AwardResources(ResourceBundle bundle, bool showFloatAway = false)
	{
		m_Coins += bundle.m_Coins;
		m_Premium += bundle.m_Premium;
		m_UnclaimedPeopleRewards += bundle.m_People;
		foreach (KeyValuePair<string, int> resource in bundle.m_Resources)
		{
			ModifyResourceAmount(resource.Key, resource.Value, showFloatAway);
		}
	}

	/// <summary>
	/// Shows the crate; its contents are added when the player closes it.
	/// </summary>
	public void AwardCrate(ResourceBundle rewards)
	{
		MenuLayerIAPCratePopup.SetData(rewards, OnCrateClaimed);
		MenuRoot.Instance().QueuePopup("MenuLayerIAPCratePopup");
	}

	private void OnCrateClaimed()
	{
		GameWorld.GetInstance().RequestAutoSave();
	}

	public void GiveQuestRewards(QuestType quest)
	{
		QuestData data = quest.Data;
		int level = quest.CreatedAtLevel;

		m_Coins += data.CalculateRewardCoins(level);
		m_Premium += data.CalculateRewardPremium(level);

		int xp = data.CalculateRewardXp(level);
		if (CampFire.GetInstance() != null)
		{
			AwardXP(xp, CampFire.GetInstance().transform.position);
		}
		else
		{
			AwardXP(xp);
		}
	}

	// ---------------------------------------------------------------------------------------------
	// Store. Tools are kept in the tool shed, so only other goods take store space.
	public int GetStoreCapacity()
	{
		return m_StoreCapacity;
	}

	public int GetStoreUsed()
	{
		int used = 0;
		ReadOnlyCollection<string> tools = SettingsDatabase.Instance().GetToolsList();
		foreach (KeyValuePair<string, int> resource in m_Resources)
		{
			if (resource.Value > 0 && !tools.Contains(resource.Key))
			{
				used += resource.Value;
			}
		}
		return used;
	}

	public bool IsStoreFull()
	{
		return GetStoreUsed() >= GetStoreCapacity();
	}

	/// <summary>
	/// Capacity is the storage space of every store at its current level. The stores call this
	/// when they load, level up or are removed.
	/// </summary>
	public void RefreshStoreCapacity()
	{
		m_StoreCapacity = 0;
		if (GameWorld.GetInstance() == null)
		{
			return;
		}

		List<Building> stores = GameWorld.GetInstance().GetAllBuildingsOfType("Store");
		for (int i = 0; i < stores.Count; i++)
		{
			EconomyLevelData data = stores[i].GetEconomyData();
			if (data != null)
			{
				m_StoreCapacity += data.m_StorageSpace;
			}
		}
	}

	/// <summary>
	/// Takes what the person carries into the store, with XP for it. A full store refuses goods
	/// other than tools: the person keeps carrying and the player is told.
	/// </summary>
	public void CollectResourceFromPerson(PeopleManager.Person person)
	{
		if (person == null || !person.IsCarryingResource())
		{
			return;
		}

		string resourceID = person.GetCarryingResourceID();
		int amount = person.GetCarryingResourceAmount();

		if (IsStoreFull() && !SettingsDatabase.Instance().IsItemATool(resourceID))
		{
			ShowStoreFullMessage();
			return;
		}

		Vector3 position = Vector3.zero;
		if (person.GetAICharacter() != null)
		{
			position = person.GetAICharacter().transform.position;
		}
		else if (Store.GetInstance() != null)
		{
			position = Store.GetInstance().transform.position;
		}

		ModifyResourceAmount(resourceID, amount);
		person.ClearCarryingResource();

		MenuLayerHUDProgressIndicators.TriggerResourceFlyToStore(position, resourceID);
		AwardXP(GetXpForResource(resourceID, amount), position);

		EventManager.Instance().TriggerEvent("hvstcol", resourceID);
		GameWorld.GetInstance().RequestAutoSave();
	}

	/// <summary>
	/// Claims a finished crafting task into the store; with no task given, the building's first
	/// finished one. Goods other than tools are claimed only as far as the store has room, the rest
	/// staying for a later claim; the task ends once all is claimed.
	/// </summary>
	public void HarvestCraftingTask(CraftingBuilding building, CraftingTask task = null)
	{
		if (task == null)
		{
			task = building.GetFirstCompleteTask();
		}
		if (task == null || task.m_CraftingData == null || !task.IsWaitingToBeHarvested())
		{
			return;
		}

		CraftingData data = task.m_CraftingData;
		int claim = data.m_RewardAmount - task.m_AlreadyClaimed;
		if (!SettingsDatabase.Instance().IsItemATool(data.m_ProductId))
		{
			claim = Mathf.Min(claim, GetStoreCapacity() - GetStoreUsed());
			if (claim <= 0 && task.m_AlreadyClaimed < data.m_RewardAmount)
			{
				ShowStoreFullMessage();
				return;
			}
		}

		if (claim > 0)
		{
			task.m_AlreadyClaimed += claim;
			ModifyResourceAmount(data.m_ProductId, claim);

			MenuLayerHUDProgressIndicators.ShowFloatAwayIcon(building, data.m_ProductId, claim);
			AwardXP(GetXpForResource(data.m_ProductId, claim), building.transform.position);

			Jet.Singleton<StatsManager>.Instance().AddToStat(StatsManager.StatID_ItemCrafted, claim, building);
			Jet.Singleton<StatsManager>.Instance().AddToResourceCollectedStat(data.m_ProductId, claim, building);
		}

		if (task.m_AlreadyClaimed >= data.m_RewardAmount)
		{
			building.FinishCrafting(task);
			Jet.Singleton<StatsManager>.Instance().OnWellBeingEvent(StatsManager.WellBeingEventId.eCraftComplete);
		}

		GameWorld.GetInstance().RequestAutoSave();
	}

	/// <summary>
	/// Not shown over another popup. Seeing it counts as a well-being event, which also tells the
	/// store house tutorial ("strful").
	/// </summary>
	private void ShowStoreFullMessage()
	{
		if (MenuRoot.Instance().IsPopupShown())
		{
			return;
		}

		MenuLayerGenericPopup.PopupData data = new MenuLayerGenericPopup.PopupData();
		data.m_Message = "StoreFull";
		data.AddOption("OK", null, "SVG/PNG/Lozenge_Button.png");
		MenuLayerGenericPopup.QueuePopup(data);

		Jet.Singleton<StatsManager>.Instance().OnWellBeingEvent(StatsManager.WellBeingEventId.eStoreFullMessageSeen);
	}

	// ---------------------------------------------------------------------------------------------
	// Premium prices

	/// <summary>
	/// Premium to skip a wait, in bands that get cheaper per minute: 1 for the first minute, 1 per
	/// 5 minutes up to an hour, 1 per 15 minutes up to a day, then 1 per hour. An hour costs 13.
	/// </summary>
	public int ConvertTimeToPremium(int seconds)
	{
		if (seconds <= 0)
		{
			return 0;
		}

		int cost = 1;
		int remaining = seconds - 60;
		cost += CostOfBand(ref remaining, 59 * 60, 5 * 60);
		cost += CostOfBand(ref remaining, 23 * 60 * 60, 15 * 60);
		cost += CostOfBand(ref remaining, int.MaxValue, 60 * 60);
		return cost;
	}

	private static int CostOfBand(ref int remaining, int bandLength, int secondsPerPremium)
	{
		if (remaining <= 0)
		{
			return 0;
		}
		int inBand = Mathf.Min(remaining, bandLength);
		remaining -= inBand;
		return Mathf.CeilToInt(inBand / (float)secondsPerPremium);
	}

	public int CoinsToPremium(int coins)
	{
		return Mathf.CeilToInt(coins * SettingsDatabase.Instance().GetFloatSetting("COIN_TO_PREMIUM"));
	}

	/// <summary>
	/// Prices goods by the time they take to make: the quickest harvest or recipe for one unit,
	/// times the amount, through ConvertTimeToPremium.
	/// </summary>
	public int GetPremiumCostForResource(string resourceID, int amount)
	{
		if (amount <= 0)
		{
			return 0;
		}

		float secondsPerUnit = -1.0f;

		ReadOnlyCollection<HarvestAction> actions = HarvestDatabase.Instance().GetActionsByResource(resourceID);
		for (int i = 0; i < actions.Count; i++)
		{
			float yield = actions[i].GetAmountOnComplete(1);
			if (yield > 0)
			{
				secondsPerUnit = Quickest(secondsPerUnit, actions[i].GetSecondsToComplete(1) / yield);
			}
		}

		ReadOnlyCollection<CraftingData> recipes = CraftingDatabase.Instance().GetProductRecipes(resourceID);
		for (int i = 0; i < recipes.Count; i++)
		{
			secondsPerUnit = Quickest(secondsPerUnit, recipes[i].TimeInSeconds / (float)Mathf.Max(1, recipes[i].m_RewardAmount));
		}

		if (secondsPerUnit < 0)
		{
			secondsPerUnit = DEFAULT_SECONDS_PER_RESOURCE;
		}

		return Mathf.Max(1, ConvertTimeToPremium(Mathf.CeilToInt(secondsPerUnit * amount)));
	}

	private static float Quickest(float current, float candidate)
	{
		return (current < 0) ? candidate : Mathf.Min(current, candidate);
	}

	/// <summary>
	/// Opens the speed-up popup for a timed job. messageTag is the popup's text tag, and also names
	/// the job in the "actionSkipped" event.
	/// </summary>
	public void SpeedUpTask(MenuLayerSpeedUpPopup.SpeedUpConfirmDelegate onConfirm, MenuLayerSpeedUpPopup.SpeedUpActionTimeLeftDelegate getTimeLeft, string messageTag)
	{
		MenuLayerSpeedUpPopup popup = MenuRoot.Instance().GetMenuLayer("MenuLayerSpeedUpPopup") as MenuLayerSpeedUpPopup;
		if (popup == null)
		{
			Jet.Debug.LogError("Economy: no MenuLayerSpeedUpPopup layer");
			return;
		}
		popup.SetData(onConfirm, getTimeLeft, messageTag);
		MenuRoot.Instance().QueuePopup("MenuLayerSpeedUpPopup");
	}

	// ---------------------------------------------------------------------------------------------
	// Purchases and offers

	/// <summary>
	/// The bonus percent of an offer on a product, set as the player picks it and applied by
	/// AwardPurchase.
	/// </summary>
	public void SetExtraIAPPercentFree(string productID, int percent)
	{
		m_ExtraIAPPercentFree[productID] = percent;
	}

	/// <summary>
	/// Premium, plus any offer bonus, flies to the HUD from the pressed IAP button; a sunshine
	/// product also starts its sunshine weather.
	/// </summary>
	public void AwardPurchase(IAPProductData product)
	{
		int premium = product.m_PremiumReward;

		int percent;
		if (m_ExtraIAPPercentFree.TryGetValue(product.m_ProductId, out percent))
		{
			premium += premium * percent / 100;
			m_ExtraIAPPercentFree.Remove(product.m_ProductId);
		}

		if (premium > 0)
		{
			if (MenuLayerParticles.GetInstance() != null)
			{
				MenuLayerParticles.GetInstance().AwardPremium(premium, MenuLayerIAP.s_LastPressedButtonLocation);
			}
			else
			{
				m_Premium += premium;
			}
		}

		if (product.m_SunshineSecs > 0)
		{
			Jet.Singleton<WeatherManager>.Instance().SetSunshine(product.m_SunshineSecs);
		}

		GameWorld.GetInstance().RequestAutoSave();
	}

	/// <summary>
	/// A purchase the store has confirmed, awarded on the world's next update.
	/// </summary>
	public void AddUnclaimedPurchase(string productID)
	{
		m_UnclaimedPurchases.Add(productID);
	}

	/// <summary>
	/// Awards the confirmed store purchases, then sends "iapy", which closes the IAP page.
	/// </summary>
	public void ProcessUnclaimedPurchases()
	{
		if (m_UnclaimedPurchases.Count <= 0)
		{
			return;
		}

		for (int i = 0; i < m_UnclaimedPurchases.Count; i++)
		{
			IAPProductData product = IAPDatabase.Instance().GetProductData(m_UnclaimedPurchases[i]);
			if (product != null)
			{
				AwardPurchase(product);
			}
			else
			{
				Jet.Debug.LogError("Economy: unknown purchase " + m_UnclaimedPurchases[i]);
			}
		}
		m_UnclaimedPurchases.Clear();

		EventManager.Instance().TriggerEvent("iapy", null);
	}

	/// <summary>
	/// The offer running today, counted in game days since the camp was started, or null.
	/// </summary>
	public OffersDatabase.OfferData GetCurrentOffers()
	{
		int day = PlayerProfile.Instance().GetGameDay() - m_FirstGameDay;
		List<OffersDatabase.OfferData> offers = OffersDatabase.Instance().GetOfferData();
		for (int i = 0; i < offers.Count; i++)
		{
			if (day >= offers[i].m_DelayDays && day < offers[i].m_DelayDays + offers[i].m_AvailableDays)
			{
				return offers[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Seconds until the current offer ends, 0 with none.
	/// </summary>
	public int GetSecondsLeftOffers()
	{
		OffersDatabase.OfferData offer = GetCurrentOffers();
		if (offer == null)
		{
			return 0;
		}
		int endDay = m_FirstGameDay + offer.m_DelayDays + offer.m_AvailableDays;
		return endDay * PlayerProfile.SECONDS_PER_GAME_DAY - PlayerProfile.Instance().GetGameTime();
	}

	// ---------------------------------------------------------------------------------------------
	// Icons. ResourceIconsDatabase names each resource's icon ("ResourceIcon_Wood"); the HUD
	// variant has the same name with a "HUD" prefix.
	private string GetIconName(string resourceID)
	{
		string icon = ResourceIconsDatabase.Instance().GetMapping(resourceID);
		if (icon == null)
		{
			icon = "ResourceIcon_" + resourceID;
		}
		return icon;
	}

	public string GetResourceIconPath(string resourceID)
	{
		if (string.IsNullOrEmpty(resourceID))
		{
			return string.Empty;
		}
		return "SVG/PNG/ResourceIcons/" + GetIconName(resourceID) + ".png";
	}

	public string GetHUDresourceIconPath(string resourceID)
	{
		if (string.IsNullOrEmpty(resourceID))
		{
			return string.Empty;
		}
		return "SVG/PNG/HUDResourceIcons/HUD" + GetIconName(resourceID) + ".png";
	}

	public void SetResourceIcon(SVGImage image, string resourceID)
	{
		image.SetTexture(GetResourceIconPath(resourceID));
	}

	public void SetHUDResourceIcon(SVGImage image, string resourceID)
	{
		image.SetTexture(GetHUDresourceIconPath(resourceID));
	}

	public Texture2D GetResourceIcon(string resourceID)
	{
		return PlatformUtils.LoadTexture(Jet.EngineConfig.ASSET_MANAGER_ROOT + GetResourceIconPath(resourceID), true);
	}

	// ---------------------------------------------------------------------------------------------
	// Where resources come from

	/// <summary>
	/// The first XP level at which the resource can be had by crafting, harvesting, scavenging or
	/// as a level-up reward, at least 1; -1 when it has no source.
	/// </summary>
	public int GetResourceIntroducedAtLevel(string resourceID)
	{
		return GetResourceLevel(resourceID, false);
	}

	/// <summary>
	/// As GetResourceIntroducedAtLevel, but with the levels at which its sources are first shown.
	/// </summary>
	public int GetResourceShowAtLevel(string resourceID)
	{
		return GetResourceLevel(resourceID, true);
	}

	private int GetResourceLevel(string resourceID, bool showLevel)
	{
		int best = -1;

		ReadOnlyCollection<CraftingData> recipes = CraftingDatabase.Instance().GetProductRecipes(resourceID);
		for (int i = 0; i < recipes.Count; i++)
		{
			int level = showLevel ? recipes[i].m_ShowAtXpLevel : recipes[i].m_UnlocksAtXpLevel;
			level = Mathf.Max(level, GetBuildingLevel(recipes[i].m_BuildingId, recipes[i].m_BuildingLevel, showLevel));
			best = Lowest(best, level);
		}

		ReadOnlyCollection<HarvestAction> actions = HarvestDatabase.Instance().GetActionsByResource(resourceID);
		for (int i = 0; i < actions.Count; i++)
		{
			int level = showLevel ? actions[i].ShowAtXpLevel : actions[i].UnlocksAtXpLevel;
			string building = EconomyDatabase.Instance().FindBuildingWithCraftData(actions[i].ActionId);
			level = Mathf.Max(level, GetBuildingLevel(building, 1, showLevel));
			best = Lowest(best, level);
		}

		foreach (ScavengeRewardData reward in ScavengeDatabase.Instance().GetAllRewards().Values)
		{
			if (reward.m_Reward == resourceID)
			{
				best = Lowest(best, reward.m_MinXp);
			}
		}

		List<ResourceBundle> levelRewards = ExperienceDatabase.Instance().GetRewards();
		for (int i = 0; i < levelRewards.Count; i++)
		{
			if (GetBundleAmount(levelRewards[i], resourceID) > 0)
			{
				best = Lowest(best, i + 1);
				break;
			}
		}

		return (best < 0) ? -1 : Mathf.Max(1, best);
	}

	/// <summary>
	/// The XP level a building's level is shown or unlocked at; 0 for an unknown building.
	/// </summary>
	private int GetBuildingLevel(string buildingID, int buildingLevel, bool showLevel)
	{
		if (string.IsNullOrEmpty(buildingID))
		{
			return 0;
		}
		EconomyLevelData data = EconomyDatabase.Instance().GetEntry(buildingID, buildingLevel);
		if (data == null)
		{
			return 0;
		}
		return showLevel ? data.m_ShowAtLevel : data.m_PreReqLevel;
	}

	private static int Lowest(int current, int candidate)
	{
		return (current < 0) ? candidate : Mathf.Min(current, candidate);
	}

	private static int GetBundleAmount(ResourceBundle bundle, string resourceID)
	{
		int amount = 0;
		bundle.m_Resources.TryGetValue(resourceID, out amount);
		return amount;
	}

	/// <summary>
	/// Null when the resource has no source at all.
	/// </summary>
	public ResourceSource GetResourceSource(string resourceID)
	{
		ResourceSource source = new ResourceSource();

		CraftingData recipe = CraftingDatabase.Instance().GetRecipeByProduct(resourceID);
		if (recipe != null)
		{
			source.m_CraftAtBuilding = recipe.m_BuildingId;
		}

		ReadOnlyCollection<HarvestAction> actions = HarvestDatabase.Instance().GetActionsByResource(resourceID);
		for (int i = 0; i < actions.Count && string.IsNullOrEmpty(source.m_HarvestFromBuilding); i++)
		{
			source.m_HarvestFromBuilding = EconomyDatabase.Instance().FindBuildingWithCraftData(actions[i].ActionId);
		}

		foreach (ScavengeRewardData reward in ScavengeDatabase.Instance().GetAllRewards().Values)
		{
			if (reward.m_Reward == resourceID)
			{
				source.m_ScavengeFromBuilding = reward.m_BuildingId;
				break;
			}
		}

		List<ResourceBundle> levelRewards = ExperienceDatabase.Instance().GetRewards();
		for (int i = 0; i < levelRewards.Count; i++)
		{
			if (GetBundleAmount(levelRewards[i], resourceID) > 0)
			{
				source.m_LevelUpRewardAt.Add(i + 1);
			}
		}

		if (string.IsNullOrEmpty(source.m_CraftAtBuilding) && string.IsNullOrEmpty(source.m_HarvestFromBuilding) &&
			string.IsNullOrEmpty(source.m_ScavengeFromBuilding) && source.m_LevelUpRewardAt.Count == 0)
		{
			return null;
		}
		return source;
	}

	/// <summary>
	/// The tool shed level whose recipe makes the tool, or -1 when the shed does not gate it.
	/// </summary>
	public int GetToolIntroducedAtShedLevel(string toolID)
	{
		CraftingData recipe = CraftingDatabase.Instance().GetRecipeByProduct(toolID);
		if (recipe != null)
		{
			if (recipe.m_PreReqBuilding == "ToolShed")
			{
				return recipe.m_PreReqBuildingLevel;
			}
			if (recipe.m_BuildingId == "ToolShed")
			{
				return recipe.m_BuildingLevel;
			}
		}
		return -1;
	}

	// ---------------------------------------------------------------------------------------------
	// Per frame, from GameWorld once the world is loaded.
	public void Process()
	{
		// One level-up screen per level gained, each with that level's rewards, when the HUD is
		// free. The rewards are added here; the screen only shows them.
		if (XpLevelTruncated > m_LevelUpShown && !MenuLayerHUDLevelUp.IsShowing() && PlayerProfile.Instance().IsSafeToShowPopup())
		{
			m_LevelUpShown++;

			ResourceBundle rewards = new ResourceBundle();
			if (m_LevelUpShown <= ExperienceDatabase.Instance().GetRewards().Count)
			{
				rewards = ExperienceDatabase.Instance().GetReward(m_LevelUpShown);
			}

			AwardResources(rewards);
			MenuLayerHUDLevelUp.SetRewards(rewards);
			MenuRoot.Instance().StartMenu(LEVEL_UP_MENU, false);
			GameWorld.GetInstance().RequestAutoSave();
		}
	}

	// ---------------------------------------------------------------------------------------------
	// Save and load

	/// <summary>
	/// A new camp: the starting bundle from the settings, no XP and a fresh casino.
	/// </summary>
	public void ResetEconomy()
	{
		ResourceBundle start = SettingsDatabase.Instance().GetStartingBundle();

		m_Coins = start.m_Coins;
		m_Premium = start.m_Premium;
		m_Xp = 0;
		m_Resources.Clear();
		foreach (KeyValuePair<string, int> resource in start.m_Resources)
		{
			m_Resources[resource.Key] = resource.Value;
		}

		m_LevelUpShown = XpLevelTruncated;
		m_UnclaimedPeopleRewards = 0;
		m_FirstGameDay = PlayerProfile.Instance().GetGameDay();
		ResetCasino();

		RefreshStoreCapacity();
	}

	private void ResetCasino()
	{
		CasinoSpins = 0;
		CasinoSpinPremiumPrice = SettingsDatabase.Instance().GetIntSetting("CASINO_SPIN_START_PRICE");
		GameDayLastCasinoSpin = -1;
		GameTimeLastCasinoSpinAdvert = NO_CASINO_ADVERT_YET;
		TotalCasinoSpinsUsed = 0;
		TotalCasinoHighValuePrizesWon = 0;
		CasinoIsLowValueMode = false;
	}

	public void Serialize(ref JObject data)
	{
		data["Coins"] = m_Coins;
		data["Premium"] = m_Premium;
		data["XP"] = m_Xp;

		JArray ids = new JArray();
		JArray counts = new JArray();
		foreach (KeyValuePair<string, int> resource in m_Resources)
		{
			ids.Add(resource.Key);
			counts.Add(resource.Value);
		}
		data[SaveGameFormat.GetOptimisedID("ResourceIDs")] = ids;
		data[SaveGameFormat.GetOptimisedID("ResourceCounts")] = counts;

		data["LevelUpShown"] = m_LevelUpShown;
		data["UnclaimedPeople"] = m_UnclaimedPeopleRewards;
		data["FirstGameDay"] = m_FirstGameDay;

		data["CasinoSpins"] = CasinoSpins;
		data["CasinoSpinPrice"] = CasinoSpinPremiumPrice;
		data["CasinoLastSpinDay"] = GameDayLastCasinoSpin;
		data["CasinoLastAdvertTime"] = GameTimeLastCasinoSpinAdvert;
		data["CasinoSpinsUsed"] = TotalCasinoSpinsUsed;
		data["CasinoHighValueWon"] = TotalCasinoHighValuePrizesWon;
		data["CasinoLowValueMode"] = CasinoIsLowValueMode;
	}

	/// <summary>
	/// Everything is reset first, so keys missing from an older save read as a fresh value rather
	/// than one left from the previous world.
	/// </summary>
	public void DeSerialize(JToken data)
	{
		m_Coins = ReadInt(data, "Coins", 0);
		m_Premium = ReadInt(data, "Premium", 0);
		m_Xp = ReadInt(data, "XP", 0);

		m_Resources.Clear();
		JArray ids = SaveGameFormat.GetProperty(data, "ResourceIDs") as JArray;
		JArray counts = SaveGameFormat.GetProperty(data, "ResourceCounts") as JArray;
		if (ids != null && counts != null)
		{
			for (int i = 0; i < ids.Count && i < counts.Count; i++)
			{
				m_Resources[ids[i].ToString()] = (int)counts[i];
			}
		}

		m_LevelUpShown = ReadInt(data, "LevelUpShown", XpLevelTruncated);
		m_UnclaimedPeopleRewards = ReadInt(data, "UnclaimedPeople", 0);
		m_FirstGameDay = ReadInt(data, "FirstGameDay", PlayerProfile.Instance().GetGameDay());

		ResetCasino();
		CasinoSpins = ReadInt(data, "CasinoSpins", CasinoSpins);
		CasinoSpinPremiumPrice = ReadInt(data, "CasinoSpinPrice", CasinoSpinPremiumPrice);
		GameDayLastCasinoSpin = ReadInt(data, "CasinoLastSpinDay", GameDayLastCasinoSpin);
		GameTimeLastCasinoSpinAdvert = ReadInt(data, "CasinoLastAdvertTime", GameTimeLastCasinoSpinAdvert);
		TotalCasinoSpinsUsed = ReadInt(data, "CasinoSpinsUsed", TotalCasinoSpinsUsed);
		TotalCasinoHighValuePrizesWon = ReadInt(data, "CasinoHighValueWon", TotalCasinoHighValuePrizesWon);
		JToken lowValue = SaveGameFormat.GetProperty(data, "CasinoLowValueMode");
		CasinoIsLowValueMode = (lowValue != null) ? (bool)lowValue : false;
	}

	private static int ReadInt(JToken data, string key, int defaultValue)
	{
		JToken value = SaveGameFormat.GetProperty(data, key);
		return (value != null) ? (int)value : defaultValue;
	}
}
