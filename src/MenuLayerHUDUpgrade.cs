/*
 * Drives the building-upgrade slide-out menu. Instance finds the named SVG elements once,
 * SetBuilding must be called before EnterPage, and EnterPage then fills every panel from the
 * economy entries for the building's current and next level. Process reads the shared menu event
 * each frame while focused, passes it through an optional whitelist, and handles the exit, upgrade
 * and ingredient actions. Upgrade hands the next level's cost bundle to Economy.SpendResources
 * with OnPurchaseUpgrade as the callback, which starts the upgrade, returns to the HUD and records
 * an analytics event. ExitPage drops the building reference.
 */
using UnityEngine;
using Jet.Menus;
using System;
using System.Globalization;
using System.Collections.Generic;
using Jet.SVG;
using Jet;
using Newtonsoft.Json;

public class MenuLayerHUDUpgrade : MenuLayerSlideOutMenu
{
	/// <summary>
	/// Set by SetBuilding and cleared by ExitPage; RefreshItems, Process and OnPurchaseUpgrade all
	/// dereference it, so it must stay set while the page is open.
	/// </summary>
	private Building m_Building;
	
	// Top Section
	private SVGImage	m_CurrentRender;
	private SVGImage	m_FutureRender;
	private SVGText		m_UpgradeToLevel;
	private SVGText		m_Title;
	
	// Panel 1
	private SVGText		m_TimeCost;
	private SVGText		m_CoinCost;
	private SVGImage	m_BankNote;
	
	// Resource Items
	private List<UpgradeResource>	m_Items = new List<UpgradeResource>();
	
	// Panel 2
	private UpgradeResource	m_ResourcePeople;
	private UpgradeResource	m_ResourceUpgrade;
	
	// Warnings
	private SVGEntity	m_Upgrade;
	private SVGEntity	m_PreReq;
	private SVGText		m_PreReqExplanation;
	
	// Panel 3
	private SVGText	m_HealthIncreaseText;
	private SVGPanel	m_HealthCurrent;
	private SVGPanel	m_HealthNext;
	
	// null handling
	private SVGEntity	m_HealthNull;
	private SVGEntity	m_ItemsNull;

	/// <summary>
	/// When empty every action passes; once it holds entries, any event not listed is swallowed by
	/// setting the menu event back to 0.
	/// </summary>
	private List<MenuAction> m_MenuActionWhitelist = new List<MenuAction>();

	/// <summary>
	/// eExit is 501, so eUpgrade is 502 and eDummy 503; the ingredients run 510 to 513 in order,
	/// which lets Process turn an ingredient action into a slot index by subtracting eIngredient0.
	/// </summary>
	public enum MenuAction
	{
		eExit = 501,
		eUpgrade,
		eDummy,
		eIngredient0 = 510,
		eIngredient1,
		eIngredient2,
		eIngredient3,
	};
	
	/// <summary>
	/// Groups the elements named after one root: for rootName "Item2" it looks up "Item2",
	/// "Item2_Icon", "Item2_Title", "Item2_Count" and "Item2_BG".
	/// </summary>
	public class UpgradeResource
	{		
		public SVGEntity	m_Root;
		public SVGText		m_Title;
		public SVGText		m_Quantity;
		public SVGImage		m_Icon;
		public SVGEntity	m_BG;
		
		public UpgradeResource(SVGResource svgResource, string rootName)
		{
			m_Root			= svgResource.Find(rootName);
			m_Icon			= svgResource.FindImage(string.Format("{0}_Icon", rootName));
			m_Title			= svgResource.FindText(string.Format("{0}_Title", rootName));
			m_Quantity		= svgResource.FindText(string.Format("{0}_Count", rootName));
			m_BG			= svgResource.Find(string.Format("{0}_BG", rootName));
			
			if (m_Title != null) m_Title.SetTextBoxType(SVGTextBoxType.SVGTextBox_Fit);
		}
		
		/// <summary>
		/// A disabled slot hides its icon, title and count but keeps its background at half the
		/// opacity (0.2 instead of 0.4), so the empty slot still shows.
		/// </summary>
		public void SetEnabled(bool enabled)
		{
			m_Icon.SetVisible(enabled);
			m_Title.SetVisible(enabled);
			m_Quantity.SetVisible(enabled);
			m_BG.SetOpacity(enabled ? 0.4f : 0.2f);
		}

		/// <summary>
		/// Shows "have / required", e.g. 3 owned of 5 gives "3 / 5" in the warning colour; equal
		/// counts get the OK colour. It also re-enables the slot.
		/// </summary>
		public void SetQuanitiy(int required, int have)
		{
			m_Quantity.SetText(string.Format("{0} / {1}", have, required));
			
			SetEnabled(true);
			
			if (required > have)
			{
				m_Quantity.SetFillColour(GameConfig.COLOR_WARNING);
			}
			else
			{
				m_Quantity.SetFillColour(GameConfig.COLOR_OK);
			}
		}

		/// <summary>
		/// The item id goes in as the title's text tag; Process later reads that title text back to
		/// open the resource source popup.
		/// </summary>
		public void SetItem(string itemId)
		{
			m_Title.SetTextTag(itemId);
			Economy.Instance().SetResourceIcon(m_Icon, itemId);
		}
	};
	
	public MenuLayerHUDUpgrade()
	{}

	/// <summary>
	/// The health bars are cast with "as", so an element that is not an SVGPanel leaves its field
	/// null. The four item slots match the four ingredient actions.
	/// </summary>
	public override bool Instance()
	{
		bool success = base.Instance();
			
		m_CurrentRender		= GetSVGResource().FindImage("Current_Image");
		m_FutureRender		= GetSVGResource().FindImage("Future_Image");
		m_TimeCost			= GetSVGResource().FindText("Time");
		m_CoinCost			= GetSVGResource().FindText("Price");
		
		SVGEntity healthCurrnt	= GetSVGResource().Find("HealthCurrent");
		SVGEntity healthNext	= GetSVGResource().Find("HealthNew");
		
		if (healthCurrnt != null)
		{
			m_HealthCurrent = healthCurrnt as SVGPanel;
		}
		if (healthNext != null)
		{
			m_HealthNext = healthNext as SVGPanel;
		}
		
		m_ItemsNull		= GetSVGResource().Find("Items_Null");
		
		m_Items.Add(new UpgradeResource(GetSVGResource(), "Item0"));
		m_Items.Add(new UpgradeResource(GetSVGResource(), "Item1"));
		m_Items.Add(new UpgradeResource(GetSVGResource(), "Item2"));
		m_Items.Add(new UpgradeResource(GetSVGResource(), "Item3"));

		m_ResourcePeople	= new UpgradeResource(GetSVGResource(), "People");
		m_ResourceUpgrade	= new UpgradeResource(GetSVGResource(), "Benefit");
		m_BankNote = GetSVGResource().FindImage("BankNote");
		
		m_Upgrade			= GetSVGResource().Find("Upgrade_Null");
		m_PreReq			= GetSVGResource().Find("PreReq_Null");
		m_PreReqExplanation	= GetSVGResource().FindText("PreReqExplanation");

		m_HealthIncreaseText	= GetSVGResource().FindText("Health_Increase");
		m_HealthNull			= GetSVGResource().Find("Health_NULL");

		// title
		m_Title = GetSVGResource().FindText("Upgrade_001");
		
		// "upgrade to level {{0}}" and "Upgrade to level {{0}}?" depending on the
		// view - one is a large title, the other is in the middle of the display. We
		// can't format in SVG land, so we need the code to do the formatting and
		// bosh the string in
		m_UpgradeToLevel = GetSVGResource().FindText("UpgradeToLevel");
		return (success);
	}
	
	public override void EnterPage()
	{
		base.EnterPage();
			
		Jet.Debug.Assert(m_Building != null, "Cannot upgrade a null building. Did you call SetBuilding?");

		RefreshItems();

		// Hack to get taller, smaller, text and items to look more square on iPad
		// As we can't have different box sizes in different resolutions
		if(MenuRoot.Instance().IsIPadAspect())
		{
			((GeNode)GetSVGResource().Find("Left:AlignTop")).SetScale(0.8f);
			((GeNode)GetSVGResource().Find("Left:AlignBottom")).SetScale(0.8f);
		}
	}
	
	/// <summary>
	/// Only when the base layer accepts the exit is the building cleared; otherwise it returns
	/// false with the state left unchanged.
	/// </summary>
	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		if (!base.ExitPage(action))
		{
			return (false);
		}
		
		m_Building	= null;
		return (true);
	}
	
	public override bool Animate()
	{
		bool animationRunning = base.Animate();

		return (animationRunning);
	}
	
	/// <summary>
	/// Runs every frame, but acts only while this layer has focus; an event of 0 means nothing
	/// happened.
	/// </summary>
	public override void Process()
	{
		base.Process();
		
		if (!HasFocus())
		{
			return;
		}
		
		int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;

		if (menuEvent != 0)
		{
			MenuAction action = (MenuAction)menuEvent;
			if (m_MenuActionWhitelist.Count > 0 && !m_MenuActionWhitelist.Contains(action))
			{
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
			}
			else
			{
				switch (action)
				{
				case MenuAction.eExit:
				{
					GameWorld.GetInstance().CancelCurrentSelection();
					MenuRoot.Instance().StartMenu("HUD", false);

					MenuLayerHUDBuildMenu.ShowOnEnter();

					MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
					break;
				}

				// With the free-build cheat on the bundle stays empty. The selection is cancelled
				// right away; starting the upgrade is left to the OnPurchaseUpgrade callback given
				// to SpendResources.
				case MenuAction.eUpgrade:
				{
					ResourceBundle bundle = new ResourceBundle();
					if (!GameCheats.BUILD_MENU_IS_FREE)
					{
						bundle.PopulateFromEconomy(EconomyDatabase.Instance().GetEntry(m_Building.GetDatabaseID(), m_Building.GetLevel() + 1));
					}

					Economy.Instance().SpendResources(bundle, OnPurchaseUpgrade);

					GameWorld.GetInstance().CancelCurrentSelection();
					MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
					break;
				}

				case MenuAction.eIngredient0:
				case MenuAction.eIngredient1:
				case MenuAction.eIngredient2:
				case MenuAction.eIngredient3:
				{
					// For example eIngredient2 (512) minus eIngredient0 (510) gives slot 2. The
					// next-level entry only gates the popup, which is keyed by that slot's title
					// text.
					int index = ((int)action - (int)MenuAction.eIngredient0);
					EconomyLevelData levelData = EconomyDatabase.Instance().GetEntry(m_Building.GetDatabaseID(), m_Building.GetLevel() + 1);
					if (levelData != null)
					{
						TechTree.Instance().ShowResourceSourcePopup(m_Items[index].m_Title.GetText());
					}
					
					MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
					break;
				}
				}
			}
		}
	}
	
	public void SetBuilding(Building toUpgrade)
	{
		m_Building = toUpgrade;
	}
	
	/// <summary>
	/// Reports true once the slide animation player has completed.
	/// </summary>
	public bool IsOpen()
	{
		return (GetAnimationPlayer().IsComplete());
	}

	/// <summary>
	/// Fills every panel from the entries for the current level and the next one; if either is
	/// missing nothing below the title is updated.
	/// </summary>
	private void RefreshItems()
	{
		EconomyLevelData entry		= EconomyDatabase.Instance().GetEntry(m_Building.GetDatabaseID(), m_Building.GetLevel());
		EconomyLevelData nextEntry	= EconomyDatabase.Instance().GetEntry(m_Building.GetDatabaseID(), m_Building.GetLevel() + 1);

		//*********
		// set title
		//*********
		m_Title.SetText(string.Format(DictionaryManager.GetPhraseFromDefultDictionary("BuildingLevel"),
			DictionaryManager.Instance().GetDictionary().GetPhrase(m_Building.GetDatabaseID()), m_Building.GetLevel()));

		// max level info: get the highest level available by counting up from
		// what we are currently at until getEntry is null
		EconomyLevelData topLevel = nextEntry;
		// Walks up the levels until GetEntry returns null. At level 3 with entries up to 5 it
		// tests 4 and 5, stops at 6, and topLevel ends as level 5.
		int testLevel = m_Building.GetLevel() + 1;
		EconomyLevelData testEntry = EconomyDatabase.Instance().GetEntry(m_Building.GetDatabaseID(), testLevel);
		while(testEntry != null)
		{
			topLevel = testEntry;
			testLevel++;
			testEntry = EconomyDatabase.Instance().GetEntry(m_Building.GetDatabaseID(), testLevel);
		}

		if (nextEntry != null && entry != null && topLevel != null)
		{
			//########
			// TIME
			//########
			m_TimeCost.SetNumber(nextEntry.GetBuildTime(), SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);

			//########
			// COINS
			//########
			m_CoinCost.SetText(nextEntry.BuildCostCoins.ToString("N0", CultureInfo.InvariantCulture));
			
			// colour coins if we can 
			if (nextEntry.BuildCostCoins > Economy.Instance().Coins)
			{
				// Coins are compared only against the coin cost; having exactly enough counts as
				// OK.
				m_CoinCost.SetFillColour(GameConfig.COLOR_WARNING);
			}
			else
			{
				m_CoinCost.SetFillColour(GameConfig.COLOR_OK);
			}

			//#########
			// RENDERS
			//#########
			entry.LoadBuildingRender(m_CurrentRender);
			nextEntry.LoadBuildingRender(m_FutureRender);
			
			//#########
			// BENEFIT
			//#########
			int upgradeBonus = nextEntry.m_UpgradeBonusAmount;
			m_ResourceUpgrade.m_Quantity.SetText("+" + upgradeBonus);
			m_ResourceUpgrade.m_Icon.SetTexture(nextEntry.m_UpgradeBounsImage);

			// and wether we show them
			m_ResourceUpgrade.m_Quantity.SetVisible(upgradeBonus > 0);
			// The count shows only for a positive bonus, and the icon and whole benefit group only
			// when an image name is given.
			m_ResourceUpgrade.m_Icon.SetVisible(!string.IsNullOrEmpty(nextEntry.m_UpgradeBounsImage));
			m_ResourceUpgrade.m_Root.SetVisible(!string.IsNullOrEmpty(nextEntry.m_UpgradeBounsImage));

			
			m_UpgradeToLevel.SetText(string.Format(DictionaryManager.GetPhraseFromDefultDictionary("UpgradeToLevel"),
				m_Building.GetLevel() + 1));

			//#########
			// HEALTHBAR
			//#########
			int healthDifference = Mathf.FloorToInt(nextEntry.m_HP - entry.m_HP);
			// The gain is floored, so 150 HP rising to 212.5 shows "+62"; the group is hidden when
			// the gain is 0 or less.
			m_HealthNull.SetVisible(healthDifference > 0);
			m_HealthIncreaseText.SetText("+" + healthDifference.ToString());

			float currentHealthRatio = 1.0f;
			float nextHealthRatio = 0.0f;
			// Both bars are scaled against the top level's HP: current 100, next 150, top 300 give
			// 0.33 and 0.5. With top HP of 0 or less the current bar stays full and the next
			// empty.
			if (topLevel.m_HP > 0.0f)
			{
				currentHealthRatio = entry.m_HP / topLevel.m_HP;
				nextHealthRatio = nextEntry.m_HP / topLevel.m_HP;
			}

			m_HealthCurrent.SetHorizontalFillCrop(currentHealthRatio);
			m_HealthNext.SetHorizontalFillCrop(nextHealthRatio);


			//###############
			// BUILD RESOURCES
			//###############
			m_ResourcePeople.SetEnabled(nextEntry.m_BuildCostPeople > 0);
			m_ResourcePeople.SetQuanitiy(nextEntry.m_BuildCostPeople, GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount());
			
			// Every slot is dimmed first so that nothing from an earlier building stays visible,
			// then slots are filled in the order of m_ResourceCosts.
			for (int i = 0; i < m_Items.Count; i++)
			{
				m_Items[i].SetEnabled(false);
			}
			
			int itemIndex = 0;
			foreach (KeyValuePair<string, int> bundle in nextEntry.m_ResourceCosts)
			{
				CreateItemIfRequired(bundle.Value, Economy.Instance().GetResourceAmount(bundle.Key), bundle.Key, ref itemIndex);
			}

			//*******************
			// PREREQUISITES
			//*******************
			TechTree.PreReqFailure preReqFailure = new TechTree.PreReqFailure();
			// Prerequisites are checked against the entry for nextEntry.m_Id at the next level and
			// decide whether the upgrade group or the explanation is shown.
			if (!TechTree.Instance().HasBuildingMetPrerequisites(EconomyDatabase.Instance().GetEntry(nextEntry.m_Id, m_Building.GetLevel() + 1), ref preReqFailure))
			{
				m_Upgrade.SetVisible(false);
				m_PreReq.SetVisible(true);
				m_PreReqExplanation.SetText( preReqFailure.GetExplanation() );
			}
			else
			{
				m_Upgrade.SetVisible(true);
				m_PreReq.SetVisible(false);
			}
		}
	}
	
	/// <summary>
	/// Costs of 0 or less are skipped without using a slot; itemIndex moves forward through the ref
	/// only when a slot is filled, and a fifth costed resource is logged instead of shown.
	/// </summary>
	private void CreateItemIfRequired(int cost, int owned, string titleTag, ref int itemIndex)
	{
		if (cost > 0)
		{
			if (itemIndex < m_Items.Count)
			{
				m_Items[itemIndex].SetQuanitiy(cost, owned);
				m_Items[itemIndex].SetItem(titleTag);

				itemIndex++;
			}
			else
			{
				Jet.Debug.LogError("Not enough items to display " + titleTag + ". Player may not be charged");
			}
		}
	}

	/// <summary>
	/// Rebuilds the same bundle as the upgrade action so the analytics event carries the cost. The
	/// target level is read before StartUpgrade, and the time left after it; positions are
	/// truncated to ints.
	/// </summary>
	public void OnPurchaseUpgrade()
	{
		ResourceBundle bundle = new ResourceBundle();

		if (!GameCheats.BUILD_MENU_IS_FREE)
		{
			bundle.PopulateFromEconomy(EconomyDatabase.Instance().GetEntry(m_Building.GetDatabaseID(), m_Building.GetLevel() + 1));
		}

		int buildingLevel = m_Building.GetLevel() + 1;
		m_Building.StartUpgrade();

		MenuRoot.Instance().StartMenu("HUD", false);

		AnalyticsEvent evt = new AnalyticsEvent("buildStarted");
		evt.AddResources(bundle);
		evt.SetParameter("buildingLevel", buildingLevel);
		evt.SetParameter("buildingName", m_Building.GetDatabaseID());
		evt.SetParameter("xLocation", (int)m_Building.transform.position.x);
		evt.SetParameter("yLocation", (int)m_Building.transform.position.y);
		evt.SetParameter("grindCurrencyCost", bundle.m_Coins);
		evt.SetParameter("timeToComplete", m_Building.GetUpgradeTimeLeft());
		Analytics.Instance().RecordEvent(evt);
	}

	/// <summary>
	/// Adding any entry switches Process into whitelist mode until ClearMenuActionWhitelist empties
	/// the list.
	/// </summary>
	public void WhitelistMenuAction(MenuAction action)
	{
		m_MenuActionWhitelist.Add(action);
	}

	public void ClearMenuActionWhitelist()
	{
		m_MenuActionWhitelist.Clear();
	}

	public override void Render(float Delta)
	{
		base.Render(Delta);
	}
}
