/*
 * Drives a newly started camp with real taps and frame steps to check the resource jobs end to
 * end: sending people from the harvest page, the fishing boat, the boat house expedition,
 * crafting, scavenging, the premium exchange and the store house. A few direct checks on the
 * harvest, respawn and reward tables follow. The helpers at the top are shared steps. Build places
 * a building and taps its finished indicator, SendPeople and QueueFirstRecipe work a page once it
 * opens, and TapIndicator waits for a HUD progress indicator and taps it. Each test first calls
 * StartPastTutorial or EnsureStarted, because every helper reads the running game's singletons and
 * menu layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jet.Menus;
using UnityEngine;
using Xunit;
using static GameTests.BuildingJobsTests;

namespace GameTests
{
	/// <summary>
	/// J8 J9 J10 J11 J12 J15 J16: harvest, fishing, the boat expedition, crafting, scavenging, the
	/// exchange and the store house, driven by taps on a new camp.
	/// </summary>
	public class ResourceJobsTests
	{
		/// <summary>
		/// Taps the first progress indicator that matches once it shows: a finished building's, or
		/// the goods waiting at the store.
		/// </summary>
		internal static void TapIndicator(Func<MenuLayerHUDProgressIndicators.HarvestItem, bool> match, int maxFrames = 900)
		{
			MenuLayer layer = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDProgressIndicators");
			// The field is non-public, so it is read by reflection. The list is fetched once, and
			// FirstOrDefault scans it again on each frame inside StepUntil.
			var items = (List<MenuLayerHUDProgressIndicators.HarvestItem>)typeof(MenuLayerHUDProgressIndicators)
				.GetField("m_HarvestItems", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(layer);
			MenuLayerHUDProgressIndicators.HarvestItem item = null;
			// The assignment inside the lambda keeps the matched item for the tap below. Only
			// active items count, so an indicator that is not showing is passed over even if it
			// matches.
			Assert.True(GameRunner.StepUntil(() => (item = items.FirstOrDefault(i => i.m_Active && match(i))) != null, maxFrames), "no indicator");
			// ScreenOf turns the button's place in the layer into screen coordinates. The 10 steps
			// after the tap let it be handled before the caller asserts.
			Vector2 point = GameRunner.ScreenOf(layer, item.m_Button);
			GameRunner.Tap(point.x, point.y);
			GameRunner.Step(10);
		}

		internal static void ClaimAtStore(string resource, int maxFrames)
		{
			// Matches on the pending resource id alone, so the first active indicator holding that
			// resource is tapped, whichever building produced it.
			TapIndicator(i => i.m_StorePendingResources != null && i.m_StorePendingResources.m_Resource == resource, maxFrames);
		}

		/// <summary>
		/// On the harvest page: the people slot (1 to 5), then the send button.
		/// </summary>
		internal static void SendPeople(int people)
		{
			Assert.True(GameRunner.StepUntilPage("Harvest", 120));
			GameRunner.Step(20);
			// The slot's number is the count of people sent, and Button01_006 sends them. The
			// steps between the taps let each one land before the next.
			GameRunner.TapOn("MenuLayerHUDHarvest", "People" + people);
			GameRunner.Step(5);
			GameRunner.TapOn("MenuLayerHUDHarvest", "Button01_006");
			GameRunner.Step(10);
		}

		internal static void Build(string id, Vector3 world, int maxFrames)
		{
			Building building = Place(id, world);
			// Waits for the finished build, taps its indicator, then checks that the tap returned
			// the building to idle.
			Assert.True(GameRunner.StepUntil(() => building.GetBuildState() == Building.BuildState.eBuildState_BuildCompleteWaitingForHarvest, maxFrames));
			TapIndicator(i => i.m_Building == building);
			Assert.Equal(Building.BuildState.eBuildState_Idle, building.GetBuildState());
		}

		/// <summary>
		/// On the crafting page: the first recipe tapped, then dragged down and across to the queue.
		/// </summary>
		internal static void QueueFirstRecipe()
		{
			Assert.True(GameRunner.StepUntilPage("Crafting", 120));
			GameRunner.Step(20);
			MenuLayer crafting = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDCrafting");
			// The first recipe card's image is both the tap target and the start of the drag to
			// the queue.
			Vector2 recipe = GameRunner.ScreenOf(crafting, crafting.FindScrollPanel("Recipes").GetMenuOptions<MenuOptionRecipeCard>()[0].m_RecipeCard.m_Image);
			GameRunner.Tap(recipe.x, recipe.y);
			GameRunner.Step(40);
			// Moves 80 to the left and 500 down in screen space over 20 frames, ending on the
			// queue.
			GameRunner.Drag(recipe, recipe + new Vector2(-80f, -500f), 20);
			GameRunner.Step(5);
		}

		[Fact]
		public void J8_PeopleSentToTheStreamBringTheWaterHomeWithXp()
		{
			GameRunner.StartPastTutorial();
			Economy economy = Economy.Instance();
			int xp = economy.Xp;
			TapBuilding(Find("Stream"));
			SendPeople(2);
			HarvestableBuilding stream = (HarvestableBuilding)Find("Stream");
			Assert.True(stream.IsHarvesting());
			// After two people are sent three stay free, so this camp starts with five free
			// people.
			Assert.Equal(3, GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount());

			ClaimAtStore("Water", 4000);
			// Two people bring 10 water, the amount FetchWater gives for two in the last test, so
			// the camp holds no water before the claim.
			Assert.Equal(10, economy.GetResourceAmount("Water"));
			// The XP can arrive some frames after the claim, so it is waited for rather than read
			// at once.
			Assert.True(GameRunner.StepUntil(() => economy.Xp > xp, 300));
			Assert.Empty(GameRunner.Errors);
		}

		/// <summary>
		/// The harvest page's slot of all the free people takes its tap with the camp fire's quest
		/// counter behind it on the screen.
		/// </summary>
		[Fact]
		public void APeopleSlotOverTheCampFiresQuestCounterTakesItsTap()
		{
			GameRunner.StartPastTutorial();
			MenuLayer harvest = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDHarvest");
			TapBuilding(Find("Stream"));
			Assert.True(GameRunner.StepUntilPage("Harvest", 120));
			GameRunner.Step(30);
			Vector2 slot = GameRunner.ScreenOf(harvest, harvest.GetSVGResource().Find("People5"));
			// The fire goes where its counter, 4 above it, shows under the slot.
			Ray ray = Camera.main.ScreenPointToRay(slot);
			// Moves along the ray to the plane y = 5, which is the counter's height above the fire
			// at y = 1. With the origin at y 20 and direction.y -0.5, t = (5 - 20) / -0.5 = 30.
			Vector3 counter = ray.GetPoint((5f - ray.origin.y) / ray.direction.y);
			GameRunner.TapOn("MenuLayerHUDHarvest", "Exit_Null");
			Assert.True(GameRunner.StepUntilPage("HUD", 120));
			Build("CampFire", new Vector3(counter.x, 1f, counter.z), 900);
			GameRunner.Step(120);

			TapBuilding(Find("Stream"));
			// If the counter took the tap on People5, fewer than five would leave and the count
			// below would not reach 0.
			SendPeople(5);
			Assert.True(((HarvestableBuilding)Find("Stream")).IsHarvesting());
			Assert.Equal(0, GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount());
		}

		[Fact]
		public void J9_TheBoatTakesTheCrewToTheFishingSpotAndTheFishReachTheStore()
		{
			GameRunner.StartPastTutorial();
			Economy economy = Economy.Instance();
			int fish = economy.GetResourceAmount("Fish");
			FishingSpot spot = (FishingSpot)Find("FishingSpot");
			FishingBoat boat = FishingBoat.GetInstance();
			// The spot lies out at sea, off the screen: the tap the camera would pass on.
			GameWorld.GetInstance().OnCameraTapBuilding(spot);
			SendPeople(1);
			Assert.True(spot.IsHarvesting());
			// While the boat is out no spot offers another run.
			Assert.True(GameRunner.StepUntil(() => boat.GetState() == FishingBoat.BoatState.eOnWayToSpot, 900));
			Assert.DoesNotContain(spot.GetContextButtons(), b => b.m_ID == "HandFishing");

			// The boat passes from the way out to the spot, and the harvest ends only after it is
			// back.
			Assert.True(GameRunner.StepUntil(() => boat.GetState() == FishingBoat.BoatState.eAtFishingSpot, 1500));
			Assert.True(GameRunner.StepUntil(() => !spot.IsHarvesting(), 4500));
			ClaimAtStore("Fish", 3000);
			// A single crew member brings 2 fish.
			Assert.Equal(fish + 2, economy.GetResourceAmount("Fish"));
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void J10_AnExpeditionSpendsItsCostReturnsAfterItsTimeAndAwardsItsCrate()
		{
			GameRunner.StartPastTutorial();
			Economy economy = Economy.Instance();
			// The boat house is mended from XP level 2.
			economy.AwardXP(100);
			// The level-up page opens by itself. It is closed and the queued messages are cleared
			// so that the HUD is the current page for the upgrade.
			Assert.True(GameRunner.StepUntil(() => MenuRoot.Instance().GetCurrentMenuName() == "LevelUp", 300));
			GameRunner.Step(20);
			GameRunner.TapOn("MenuLayerHUDLevelUp", "CloseButton");
			Assert.True(GameRunner.StepUntilPage("HUD", 300));
			MenuLayerMessage.ClearAllMessages();

			BoatHouse boatHouse = (BoatHouse)Find("BoatHouse");
			StartUpgrading("BoatHouse");
			Assert.True(GameRunner.StepUntil(() => boatHouse.GetBuildState() == Building.BuildState.eBuildState_UpgradeCompleteWaitingForHarvest, 15000));
			TapIndicator(i => i.m_Building == boatHouse);
			Assert.Equal(2, boatHouse.GetLevel());

			economy.TopUpResource("Food", 10);
			economy.TopUpResource("Wood", 10);
			int coins = economy.Coins;
			TapBuilding(boatHouse);
			TapContext(boatHouse, "Expedition");
			SendPeople(5);
			BoatHouse.ExpeditionData expedition = boatHouse.GetExpeditionData();
			Assert.True(expedition.m_ExpeditionStarted);
			// The expedition is expected to spend all of the food held after the top-up.
			Assert.Equal(0, economy.GetResourceAmount("Food"));

			Assert.True(GameRunner.StepUntil(() => expedition.m_ExpeditionFinished, 30000));
			TapIndicator(i => i.m_Building == boatHouse);
			Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerIAPCratePopup"));
			GameRunner.Step(20);
			GameRunner.TapOn("MenuLayerIAPCratePopup", "CrateButton");
			GameRunner.Step(60);
			GameRunner.TapOn("MenuLayerIAPCratePopup", "Exit_Null");
			// The crate is expected to pay 100 coins. The coins can arrive some frames after the
			// popup closes, so they are waited for.
			Assert.True(GameRunner.StepUntil(() => economy.Coins == coins + 100, 120));
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void J11_ARecipeDraggedToTheQueueSpendsItsIngredientsAndItsProductReachesTheStore()
		{
			GameRunner.StartPastTutorial();
			Economy economy = Economy.Instance();
			Build("CampFire", new Vector3(3f, 1f, -3f), 900);
			// The workshop is given a longer build wait than the camp fire.
			Build("Workshop", new Vector3(14f, 1f, -4f), 1500);
			CraftingBuilding workshop = (CraftingBuilding)Find("Workshop");
			int wood = economy.GetResourceAmount("Wood");
			int stone = economy.GetResourceAmount("Stone");
			TapBuilding(workshop);
			// The first recipe is the axe.
			QueueFirstRecipe();
			// The axe costs 5 wood and 3 stone, spent as soon as it is queued.
			Assert.Equal(wood - 5, economy.GetResourceAmount("Wood"));
			Assert.Equal(stone - 3, economy.GetResourceAmount("Stone"));

			// The axe is collected on the HUD, where the indicators take taps.
			GameRunner.TapOn("MenuLayerHUDCrafting", "Exit_Null");
			TapIndicator(i => i.m_Building == workshop, 2400);
			Assert.True(GameRunner.StepUntil(() => economy.GetResourceAmount("Axe") == 1, 600));

			// A second queue place is bought for premium.
			TapBuilding(workshop);
			Assert.True(GameRunner.StepUntilPage("Crafting", 120));
			GameRunner.Step(20);
			int premium = economy.Premium;
			// Queue1 is the second queue place. Tapping it while it is locked opens the purchase
			// popup, and Button01_002 confirms the purchase.
			GameRunner.TapOn("MenuLayerHUDCrafting", "Queue1");
			Assert.True(GameRunner.StepUntil(() => MenuRoot.Instance().IsPopupShown("MenuLayerGenericPopup"), 60));
			GameRunner.Step(20);
			GameRunner.TapOn("MenuLayerGenericPopup", "Button01_002");
			GameRunner.Step(5);
			Assert.Equal(1, workshop.CraftingSlotsPurcahsed);
			// The price is read from the same setting the game uses, so a change to it does not
			// break the check.
			Assert.Equal(premium - SettingsDatabase.Instance().GetIntSetting("CRAFTING_SLOT_PREMIUM_COST_2"), economy.Premium);
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void J12_AScavengedSpotGivesOneRewardAndIsRemoved()
		{
			GameRunner.StartPastTutorial();
			ScavengableBuilding crate = (ScavengableBuilding)Find("ScavengeCrate");
			TapBuilding(crate);
			TapContext(crate, "Scavenge");
			Assert.True(crate.IsScavenging());
			// The reward is read before the claim, because the crate is destroyed after it.
			string reward = crate.ScavengeReward;
			int held = Economy.Instance().GetResourceAmount(reward);

			ClaimAtStore(reward, 6000);
			// Unity's overloaded equality makes a destroyed object compare equal to null.
			Assert.True(crate == null);
			Assert.Equal(held + 1, Economy.Instance().GetResourceAmount(reward));
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void J15_AShortBuildIsPaidUpInPremiumThroughTheExchange()
		{
			GameRunner.StartPastTutorial();
			Economy economy = Economy.Instance();
			// Sets wood to exactly 3 by adding the difference. With 12 held, the change is -9.
			economy.ModifyResourceAmount("Wood", 3 - economy.GetResourceAmount("Wood"));
			int premium = economy.Premium;
			Building fire = Place("CampFire", new Vector3(3f, 1f, -3f));
			Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerExchangePopup"));
			GameRunner.Step(20);
			GameRunner.TapOn("MenuLayerExchangePopup", "Exchange_Null");
			GameRunner.Step(5);

			// The camp fire needs 5 wood, so 2 are bought with premium, and the 3 held plus the 2
			// bought are all spent.
			Assert.Equal(premium - economy.GetPremiumCostForResource("Wood", 2), economy.Premium);
			Assert.Equal(0, economy.GetResourceAmount("Wood"));
			Assert.Equal(Building.BuildState.eBuildState_Building, fire.GetBuildState());
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void J16_AnItemPickedInTheStoreHouseIsDiscarded()
		{
			GameRunner.StartPastTutorial();
			Economy economy = Economy.Instance();
			TapBuilding(Find("Store"));
			Assert.True(GameRunner.StepUntilPage("StoreHouse", 120));
			GameRunner.Step(20);
			MenuLayer storeHouse = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDStoreHouse");
			MenuOptionStoreRow row = storeHouse.FindScrollPanel("Items").GetMenuOptions<MenuOptionStoreRow>()[0];
			// The first item of the first row is picked, and only one unit of it is discarded.
			string item = row.m_Items[0].ResourceId;
			int held = economy.GetResourceAmount(item);
			Vector2 point = GameRunner.ScreenOf(storeHouse, row.m_Items[0].m_Icon);
			GameRunner.Tap(point.x, point.y);
			GameRunner.Step(30);
			GameRunner.TapOn("MenuLayerHUDStoreHouse", "RecycleConfirmButton");
			GameRunner.Step(5);
			Assert.Equal(held - 1, economy.GetResourceAmount(item));
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void HarvestsYieldMoreAndFasterWithMorePeopleAndNeedTheirTool()
		{
			GameRunner.EnsureStarted();
			HarvestAction water = HarvestDatabase.Instance().GetAction("FetchWater");
			Assert.Equal(5f, water.GetAmountOnComplete(1));
			Assert.Equal(10f, water.GetAmountOnComplete(2));
			// Two people give twice what one gives, but nine give 25 rather than 45.
			Assert.Equal(25f, water.GetAmountOnComplete(9));
			Assert.True(water.GetSecondsToComplete(5) < water.GetSecondsToComplete(1));

			// The forest offers its best wood action for the tools held: sticks by hand, chopping
			// once there is an axe.
			GameRunner.StartPastTutorial();
			Building forest = Find("Forest");
			Assert.Equal(new[] { "GatherSticks" }, forest.GetContextButtons().Select(b => b.m_ID));
			Economy.Instance().ModifyResourceAmount("Axe", 1);
			Assert.Equal(new[] { "ChopWood" }, forest.GetContextButtons().Select(b => b.m_ID));
			// Fields grow no crops in winter.
			Assert.False(HarvestDatabase.Instance().GetAction("PlantCrops").IsAvailableInSeason(WeatherManager.Season.eWinter));
		}

		[Fact]
		public void SpotsSearchedBelowTheMinimumAreRespawned()
		{
			GameRunner.StartPastTutorial();
			GameWorld world = GameWorld.GetInstance();
			// Scavenge spots are removed one at a time, with a frame after each, until fewer than
			// five are left.
			while (ScavengableBuilding.ScavengableCount >= 5)
			{
				world.RemoveBuilding(world.GetAllBuildings().First(b => b is ScavengableBuilding));
				GameRunner.Step(1);
			}
			// One spot comes back once the respawn time has passed (900 seconds of game time).
			GameRunner.Step(20 * 30);
			// After 600 frames nothing has come back yet. The last wait allows up to 30000 frames
			// for the fifth spot.
			Assert.Equal(4, ScavengableBuilding.ScavengableCount);
			Assert.True(GameRunner.StepUntil(() => ScavengableBuilding.ScavengableCount == 5, 30000));
		}

		[Fact]
		public void ScavengeRewardsFollowTheirWeightsWithinTheirLevels()
		{
			GameRunner.EnsureStarted();
			Dictionary<string, int> counts = new Dictionary<string, int>();
			// 2000 draws keep the wood-to-fish ratio near 2, within the allowed range of 1.6 to
			// 2.5.
			for (int i = 0; i < 2000; i++)
			{
				string reward = ScavengeDatabase.Instance().GetRandomRewardForLevel("ScavengeCrate", 1).m_Reward;
				// Adds one to the reward's count, or starts it at 1 on first sight.
				counts[reward] = counts.TryGetValue(reward, out int n) ? n + 1 : 1;
			}
			// The axe is a prize from level 2 only; wood (40) comes about twice as often as fish (20).
			Assert.False(counts.ContainsKey("Axe"));
			Assert.InRange(counts["Wood"] / (float)counts["Fish"], 1.6f, 2.5f);
		}
	}
}
