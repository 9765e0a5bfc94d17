using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jet;
using Jet.Menus;
using Jet.SVG;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static GameTests.BuildingJobsTests;

namespace GameTests
{
	/// <summary>
	/// J20 J21 J22 J23 J24 J37: the daily reward, the casino, the IAP store, the coin store, getting
	/// and naming people, naming the camp, driven by taps on a new camp; then the rules they rest on.
	/// </summary>
	public class ShopJobsTests
	{
		/// <summary>
		/// The economy as a save holds it, changed, then read back as the world's load reads it.
		/// </summary>
		static void LoadEconomy(Action<JObject> change)
		{
			JObject data = new JObject();
			Economy.Instance().Serialize(ref data);
			change(data);
			Economy.Instance().DeSerialize(data);
		}

		/// <summary>
		/// A camp at the start of an XP level whose level-up has been shown.
		/// </summary>
		internal static void AtLevel(int level)
		{
			LoadEconomy(e => { e["XP"] = (int)Economy.Instance().GetXpForLevel(level); e["LevelUpShown"] = level; });
		}

		/// <summary>
		/// The daily rewards as a save holds them: the streak's day and the game day they were last
		/// looked at; no reward or crate waiting.
		/// </summary>
		static void LoadRewards(int rewardDay, int lastUpdate)
		{
			Singleton<DailyRewardsManager>.Instance().DeSerialize(new JObject { ["RewardDay"] = rewardDay, ["LastUpdate"] = lastUpdate, ["TAvail"] = false,
				["SmCrClaimed"] = 0, ["LgCrClaimed"] = 0, ["SmCrAvail"] = false, ["LgCrAvail"] = false });
		}

		static int Today
		{
			get { return PlayerProfile.Instance().GetGameDay(); }
		}

		static string Text(string layer, string name)
		{
			return MenuRoot.Instance().GetMenuLayer(layer).GetSVGResource().FindText(name).GetText();
		}

		static bool PopupShown(string layer)
		{
			return MenuRoot.Instance().IsPopupShown(layer);
		}

		static void TypeOnKeyboard(string popup, string text)
		{
			GameRunner.TapOn(popup, "TextField");
			GameRunner.Step(2);
			TouchScreenKeyboard.SetHostText(text);
			GameRunner.Step(2);
			GameRunner.TapOn(popup, "ConfirmButton");
			GameRunner.Step(20);
		}

		[Fact]
		public void J20_ANewDayShowsTheStreakDaysRewardClaimingPaysItAndACrateIsClaimedFromItsCrate()
		{
			GameRunner.StartPastTutorial();
			Economy economy = Economy.Instance();
			AtLevel(2);
			// Yesterday was the streak's first day; today's reward is the second day's 75 coins.
			LoadRewards(1, Today - 1);
			Assert.True(GameRunner.StepUntil(() => PopupShown("MenuLayerDailyRewardsPopup"), 120));
			GameRunner.Step(20);
			Assert.Equal("Day 2", Text("MenuLayerDailyRewardsPopup", "DayCount"));
			Assert.Equal("75", Text("MenuLayerDailyRewardsPopup", "VAR:RewardAmount"));
			int coins = economy.Coins;
			GameRunner.TapOn("MenuLayerDailyRewardsPopup", "ClaimButton_NULL");
			GameRunner.Step(10);
			Assert.False(PopupShown("MenuLayerDailyRewardsPopup"));
			Assert.Equal(coins + 75, economy.Coins);

			// A day on, the third day's reward is a small crate: it stands in the camp and a tap opens it.
			LoadRewards(2, Today - 1);
			Assert.True(GameRunner.StepUntil(() => PopupShown("MenuLayerDailyRewardsPopup"), 120));
			GameRunner.Step(20);
			GameRunner.TapOn("MenuLayerDailyRewardsPopup", "ClaimButton_NULL");
			RewardCrate crate = UnityEngine.Object.FindObjectsOfType<RewardCrate>().First(c => c.m_CrateType == RewardCrate.CrateType.eRewardSmall);
			Vector3 camera = Vector3.zero;
			GameRunner.StepUntil(() => camera == (camera = Camera.main.transform.position), 300);
			Vector2 point = GameRunner.ScreenOf(crate.transform.position + Vector3.up * 0.5f);
			GameRunner.Tap(point.x, point.y);
			GameRunner.Step(30);
			Assert.True(PopupShown("MenuLayerScavengePopup"));
			int wood = economy.GetResourceAmount("Wood");
			GameRunner.TapOn("MenuLayerScavengePopup", "Exit_Null");
			GameRunner.Step(10);
			// The first small crate: 50 coins and 10 wood.
			Assert.Equal(coins + 75 + 50, economy.Coins);
			Assert.Equal(wood + 10, economy.GetResourceAmount("Wood"));
			Assert.False(Singleton<DailyRewardsManager>.Instance().IsSmallCrateAvailable());
			Assert.Empty(GameRunner.Errors);
		}

		/// <summary>
		/// A camp at level 3 whose save holds a casino; its context button opens the casino page.
		/// </summary>
		static MenuLayer OpenCasino()
		{
			AtLevel(3);
			Building casino = GameWorld.GetInstance().LoadBuildingFromJSON(JObject.Parse(
				"{\"DatabaseID\":\"Casino\",\"XPos\":14.0,\"ZPos\":-5.0,\"level\":1,\"PlacementConfirmed\":true,\"BuildState\":\"IDLE\"}"));
			GameRunner.Step(5);
			TapBuilding(casino);
			TapContext(casino, "PlaySpinner");
			Assert.True(GameRunner.StepUntilPage("Casino", 120));
			MenuLayer layer = MenuRoot.Instance().GetMenuLayer("MenuLayerCasino");
			// The exit shows while the wheel is idle.
			GameRunner.Step(30);
			Assert.True(GameRunner.StepUntil(() => layer.GetSVGResource().Find("Exit_Null").IsVisible(), 300), "the wheel did not come in");
			return layer;
		}

		/// <summary>
		/// Everything a prize can add to, spins included.
		/// </summary>
		static int Wealth()
		{
			Economy economy = Economy.Instance();
			return economy.Coins + economy.Premium + economy.Xp + economy.CasinoSpins + economy.GetAllResources().Values.Sum();
		}

		/// <summary>
		/// Spins the wheel, checks that the prize it shows is what the camp gains, and puts the prize
		/// away until the wheel is back.
		/// </summary>
		static void Spin(MenuLayer casino)
		{
			Economy economy = Economy.Instance();
			int used = economy.TotalCasinoSpinsUsed;
			int wealth = Wealth();
			GameRunner.TapOn("MenuLayerCasino", "SpinButton");
			Assert.True(GameRunner.StepUntil(() => economy.TotalCasinoSpinsUsed == used + 1, 1500), "no prize");
			int prize = int.Parse(casino.GetSVGResource().FindText("WonPrizeLabel").GetText());
			Assert.True(prize > 0);
			Assert.Equal(wealth - 1 + prize, Wealth());
			GameRunner.Tap(500f, 600f);
			Assert.True(GameRunner.StepUntil(() => casino.GetSVGResource().Find("Exit_Null").IsVisible(), 600), "the wheel did not come back");
		}

		[Fact]
		public void J21_TheFreeSpinThenABoughtSpinAtTheRisingPriceEachAwardAPrize()
		{
			GameRunner.StartPastTutorial();
			Economy economy = Economy.Instance();
			MenuLayer casino = OpenCasino();
			// A new day's free spin (a won spin is spun too).
			Assert.Equal(1, economy.CasinoSpins);
			do
			{
				Spin(casino);
			}
			while (economy.CasinoSpins > 0);

			economy.Premium = 20;
			GameRunner.TapOn("MenuLayerCasino", "BuySpinButton");
			GameRunner.Step(5);
			Assert.Equal(15, economy.Premium);
			Assert.Equal(1, economy.CasinoSpins);
			Assert.Equal("10", casino.GetSVGResource().FindText("BuyCostLabel").GetText());
			Spin(casino);
			// The first prize of the full table is a high-value one.
			Assert.Equal(1, economy.TotalCasinoHighValuePrizesWon);
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void J22_TheStoreListsTheProductsFailsUnpaidAndAPaidPurchaseAwardsThePremiumWithTheOffersBonus()
		{
			GameRunner.StartPastTutorial();
			Economy economy = Economy.Instance();
			// The camp was started three days ago: the first offer adds 20% to the third product.
			LoadEconomy(e => e["FirstGameDay"] = Today - 3);
			GameRunner.TapOn("MenuLayerHUD", "Premium_IAPButton");
			Assert.True(GameRunner.StepUntilPage("IAP", 120));
			GameRunner.Step(30);
			SVGEntity row = MenuRoot.Instance().GetMenuLayer("MenuLayerIAP").GetSVGResource().Find("IAP2");
			Assert.Equal("$4.99", ((SVGText)row.Find(row, "IAP_Price", typeof(SVGText))).GetText());
			Assert.Equal("450", ((SVGText)row.Find(row, "IAP_Qty", typeof(SVGText))).GetText());

			// The store answers unpaid: the failure is shown and nothing is awarded.
			int premium = economy.Premium;
			GameRunner.TapOn("MenuLayerIAP", "IAP2");
			GameRunner.Step(20);
			Assert.True(PopupShown("MenuLayerGenericPopup"));
			Assert.Equal("Purchase Failed", Text("MenuLayerGenericPopup", "Var:Title"));
			GameRunner.TapOn("MenuLayerGenericPopup", "Button");
			GameRunner.Step(30);
			Assert.Equal(premium, economy.Premium);
			Assert.Equal("IAP", MenuRoot.Instance().GetCurrentMenuName());

			AppStore.SetAnswersPaid(true);
			try
			{
				GameRunner.TapOn("MenuLayerIAP", "IAP2");
				Assert.True(GameRunner.StepUntilPage("HUD", 600));
				Assert.Equal(premium + 540, economy.Premium);
			}
			finally
			{
				AppStore.SetAnswersPaid(false);
			}
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void J23_ACoinPackIsBoughtForPremiumAndTooLittlePremiumOffersTheStore()
		{
			GameRunner.StartPastTutorial();
			Economy economy = Economy.Instance();
			economy.Premium = 20;
			int coins = economy.Coins;
			GameRunner.TapOn("MenuLayerHUD", "CoinStoreButton");
			Assert.True(GameRunner.StepUntilPage("CoinStore", 120));
			GameRunner.Step(30);
			GameRunner.TapOn("MenuLayerCoinStore", "Pack0");
			Assert.Equal(10, economy.Premium);
			Assert.True(GameRunner.StepUntil(() => economy.Coins == coins + 100, 300));

			// The third pack costs 100 premium: the store is offered instead.
			GameRunner.TapOn("MenuLayerCoinStore", "Pack2");
			GameRunner.Step(20);
			Assert.True(PopupShown("MenuLayerGenericPopup"));
			GameRunner.TapOn("MenuLayerGenericPopup", "Button01_002");
			Assert.True(GameRunner.StepUntilPage("IAP", 120));
			Assert.Equal(10, economy.Premium);
			Assert.Equal(coins + 100, economy.Coins);
			Assert.Empty(GameRunner.Errors);
		}

		static void RenameFromSlot(int slot, string name)
		{
			MenuLayer layer = MenuRoot.Instance().GetMenuLayer("MenuLayerGetPeople");
			var slots = (List<SVGEntity>)typeof(MenuLayerGetPeople).GetField("m_CamperNulls", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(layer);
			Vector2 point = GameRunner.ScreenOf(layer, slots[slot]);
			GameRunner.Tap(point.x, point.y);
			GameRunner.Step(30);
			Assert.True(PopupShown("MenuLayerCharacterNamePopup"));
			TypeOnKeyboard("MenuLayerCharacterNamePopup", name);
		}

		[Fact]
		public void J24_APersonBoughtAtThePopulationsPriceArrivesAndIsRenamedFromTheKeyboard()
		{
			GameRunner.StartPastTutorial();
			Economy economy = Economy.Instance();
			PeopleManager people = GameWorld.GetInstance().GetPeopleManager();
			// The people button shows from level 2.
			AtLevel(2);
			GameRunner.Step(5);
			int coins = economy.Coins;
			GameRunner.TapOn("MenuLayerHUD", "BuyPeopleButton");
			Assert.True(GameRunner.StepUntilPage("GetPeople", 120));
			GameRunner.Step(30);
			GameRunner.TapOn("MenuLayerGetPeople", "BuyCamperButton");
			GameRunner.Step(30);
			// The sixth person costs the price for five.
			Assert.Equal(6, people.GetPopulationCount());
			Assert.Equal(coins - 100, economy.Coins);
			PeopleManager.Person person = people.GetAllPeople()[5];
			Assert.NotNull(person.m_AICharacter);

			RenameFromSlot(5, "Ada");
			Assert.Equal("Ada", person.Name);
			// An empty name is refused.
			RenameFromSlot(5, "");
			Assert.Equal("Ada", person.Name);
			Assert.Single(OnlineJobsTests.Events(), e => (string)e["eventName"] == "renamePerson");
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void J37_TheSignsNamePopupNamesTheCampAndTheNameIsSaved()
		{
			GameRunner.StartPastTutorial();
			VillageSign sign = (VillageSign)Find("VillageSign");
			TapBuilding(sign);
			TapContext(sign, "NameCamp");
			Assert.True(PopupShown("MenuLayerCampNamePopup"));
			GameRunner.Step(20);
			TypeOnKeyboard("MenuLayerCampNamePopup", "Lakeside");
			Assert.Equal("LAKESIDE", sign.Name);
			Assert.Equal("LAKESIDE", sign.GetComponentInChildren<EdenSign>().m_DesiredText);
			Assert.Equal("LAKESIDE", (string)SavedBuilding("VillageSign")["CampName"]);
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void DailyStreakGrowsByADayRestartsAfterAGapAndItsMultiplierIsCappedPastTheTable()
		{
			// Past its seven days the table repeats, a quarter more each time round, rounded up to
			// fives and capped at double.
			GameRunner.EnsureStarted();
			DailyRewardDatabase table = DailyRewardDatabase.Instance();
			Assert.Equal(50, table.GetDataForDay(1).GetCoins());
			Assert.Equal(65, table.GetDataForDay(8).GetCoins());
			Assert.Equal(75, table.GetDataForDay(15).GetCoins());
			Assert.Equal(100, table.GetDataForDay(29).GetCoins());
			Assert.Equal(100, table.GetDataForDay(36).GetCoins());
			Assert.Equal(15, table.GetDataForDay(14).GetPremium());

			DailyRewardsManager rewards = Singleton<DailyRewardsManager>.Instance();
			JObject saved = new JObject();
			Economy.Instance().Serialize(ref saved);
			try
			{
				AtLevel(2);
				LoadRewards(3, Today - 1);
				rewards.Update();
				Assert.Equal(4, rewards.GetRewardDay());
				Assert.True(rewards.RewardIsAvailable());
				// The same day again gives nothing more.
				LoadRewards(4, Today);
				rewards.Update();
				Assert.Equal(4, rewards.GetRewardDay());
				Assert.False(rewards.RewardIsAvailable());
				// A day missed starts the streak again.
				LoadRewards(3, Today - 2);
				rewards.Update();
				Assert.Equal(1, rewards.GetRewardDay());
				Assert.True(rewards.RewardIsAvailable());
				// A first day starts the streak without a reward.
				LoadRewards(-1, Today - 1);
				rewards.Update();
				Assert.Equal(0, rewards.GetRewardDay());
				Assert.False(rewards.RewardIsAvailable());
				// Below the minimum level the day passes without one.
				AtLevel(1);
				LoadRewards(3, Today - 1);
				rewards.Update();
				AtLevel(2);
				rewards.Update();
				Assert.Equal(3, rewards.GetRewardDay());
				Assert.False(rewards.RewardIsAvailable());
			}
			finally
			{
				LoadRewards(0, Today);
				MenuRoot.Instance().RemovePopup("MenuLayerDailyRewardsPopup");
				Economy.Instance().DeSerialize(saved);
			}
		}

		static object Member(object o, string name)
		{
			FieldInfo field = o.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			return field != null ? field.GetValue(o) : o.GetType().GetProperty(name).GetValue(o);
		}

		[Fact]
		public void CasinoPriceStartsEachDayAfreshRisesPerSpinBoughtToItsCapAndItsPrizesKeepToTheirCaps()
		{
			GameRunner.StartPastTutorial();
			Economy economy = Economy.Instance();
			// Yesterday's raised price; and a store with no stone, which every building to come needs.
			LoadEconomy(e => { e["CasinoSpinPrice"] = 30; e["CasinoLastSpinDay"] = Today - 1; });
			economy.ModifyResourceAmount("Stone", -economy.GetResourceAmount("Stone"));
			MenuLayer casino = OpenCasino();
			Assert.Equal(5, economy.CasinoSpinPremiumPrice);

			// Eight wedges; a resource is offered up to 20 at a time, and no more than 10 premium's worth.
			IList prizes = (IList)Member(casino, "m_Prizes");
			Assert.Equal(8, prizes.Count);
			object stone = prizes.Cast<object>().First(p => (string)Member(p, "ID") == "Stone");
			Assert.InRange((int)Member(stone, "Amount"), 1, 20);
			Assert.All(prizes.Cast<object>().Where(p => Member(p, "m_PrizeType").ToString() == "eResource"), p => Assert.InRange((int)Member(p, "PremiumCost"), 0, 10));

			// Spins are bought only with none left; each raises the price by 5, up to 50.
			economy.CasinoSpins = 0;
			economy.Premium = 100;
			economy.CasinoSpinPremiumPrice = 45;
			GameRunner.TapOn("MenuLayerCasino", "BuySpinButton");
			GameRunner.Step(5);
			Assert.Equal(55, economy.Premium);
			Assert.Equal(50, economy.CasinoSpinPremiumPrice);
			GameRunner.TapOn("MenuLayerCasino", "BuySpinButton");
			GameRunner.Step(5);
			Assert.Equal(55, economy.Premium);
			economy.CasinoSpins = 0;
			GameRunner.TapOn("MenuLayerCasino", "BuySpinButton");
			GameRunner.Step(5);
			Assert.Equal(5, economy.Premium);
			Assert.Equal(50, economy.CasinoSpinPremiumPrice);
			// Too little premium buys nothing.
			economy.CasinoSpins = 0;
			GameRunner.TapOn("MenuLayerCasino", "BuySpinButton");
			GameRunner.Step(5);
			Assert.Equal(5, economy.Premium);
			Assert.Equal(0, economy.CasinoSpins);
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void OfferRunsOnItsDaysFromTheCampsStartAndItsBonusIsAddedToOnePurchase()
		{
			GameRunner.EnsureStarted();
			Economy economy = Economy.Instance();
			JObject saved = new JObject();
			economy.Serialize(ref saved);
			try
			{
				// The first offer runs on the camp's days 3 and 4.
				LoadEconomy(e => e["FirstGameDay"] = Today - 2);
				Assert.Null(economy.GetCurrentOffers());
				LoadEconomy(e => e["FirstGameDay"] = Today - 5);
				Assert.Null(economy.GetCurrentOffers());
				LoadEconomy(e => e["FirstGameDay"] = Today - 4);
				Assert.Equal(20, economy.GetCurrentOffers().m_BonusPercentages["Premium3"]);
				Assert.InRange(economy.GetSecondsLeftOffers(), 1, PlayerProfile.SECONDS_PER_GAME_DAY);

				IAPProductData product = IAPDatabase.Instance().GetProductData("Premium3");
				int premium = economy.Premium;
				economy.SetExtraIAPPercentFree("Premium3", 20);
				economy.AwardPurchase(product);
				Assert.True(GameRunner.StepUntil(() => economy.Premium == premium + 540, 300));
				economy.AwardPurchase(product);
				Assert.True(GameRunner.StepUntil(() => economy.Premium == premium + 540 + 450, 300));
			}
			finally
			{
				economy.DeSerialize(saved);
			}
		}

		[Fact]
		public void NewPersonCostsTheRowForThePopulationOrTheNearestBelow()
		{
			GameRunner.EnsureStarted();
			SettingsDatabase settings = SettingsDatabase.Instance();
			Assert.Equal(50, settings.GetNewPersonCost(0));
			Assert.Equal(50, settings.GetNewPersonCost(4));
			Assert.Equal(100, settings.GetNewPersonCost(5));
			Assert.Equal(100, settings.GetNewPersonCost(7));
			Assert.Equal(200, settings.GetNewPersonCost(8));
			Assert.Equal(400, settings.GetNewPersonCost(30));
		}
	}
}
