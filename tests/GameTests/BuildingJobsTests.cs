/*
 * Drives a started camp through GameRunner's taps, drags and frame steps to check building jobs,
 * and checks placement, the tech tree and speed-up pricing by calling the game's classes directly.
 * The internal helpers are also used by other test classes: Find looks a building up by database
 * id, TapBuilding and TapContext select a building and press one of its context buttons,
 * OpenBuildMenuAt, Place and StartUpgrading work the build menu, and SavedBuilding forces a save
 * and reads one building's record back. TapContext needs its building already selected, so callers
 * run TapBuilding first. Most tests begin with GameRunner.StartPastTutorial, and several end by
 * asserting that GameRunner.Errors is empty.
 */
using System.IO;
using System.Linq;
using Jet.Menus;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
	/// <summary>
	/// J4 J5 J6 J7 J13 J14 J38: buildings placed, upgraded, moved, removed, sold and repaired, tasks
	/// sped up, the task menu; each driven by taps on the views and the world of a new camp.
	/// </summary>
	public class BuildingJobsTests
	{
		/// <summary>
		/// Returns the first building whose database id matches, or null when none does; if two
		/// buildings share an id, a freshly placed one may not be the one returned.
		/// </summary>
		internal static Building Find(string id)
		{
			return GameWorld.GetInstance().GetAllBuildings().FirstOrDefault(b => b.GetDatabaseID() == id);
		}

		/// <summary>
		/// Taps a building once the camera has come to rest.
		/// </summary>
		internal static void TapBuilding(Building building)
		{
			// Starts at zero, so the first check compares the camera against the origin.
			Vector3 camera = Vector3.zero;
			// The left side is read before the assignment stores the new position, so the
			// condition holds once two successive checks see the same camera position; the wait is
			// capped at 120 frames.
			GameRunner.StepUntil(() => camera == (camera = Camera.main.transform.position), 120);
			// Taken after the camera rests, because a moving camera would shift the building's
			// screen point between measuring and tapping.
			Vector2 point = GameRunner.ScreenOf(building.transform.position);
			GameRunner.Tap(point.x, point.y);
			GameRunner.Step(30);
		}

		/// <summary>
		/// Taps the selected building's context button of that id.
		/// </summary>
		internal static void TapContext(Building building, string id)
		{
			// The button's place in the building's list is the suffix of the "Option" entity that
			// gets tapped; -1 means the id is not offered and fails the next assert.
			int index = building.GetContextButtons().FindIndex(button => button.m_ID == id);
			Assert.True(index >= 0, id + " is not offered");
			// The context layer belongs to the selected building, so tapping an option of any
			// other building would act on the wrong one.
			Assert.Equal(building, GameWorld.GetInstance().GetSelectedBuilding());
			MenuLayer context = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDContext");
			// Taps made while the context layer's opening animation plays could miss, so the wait
			// lasts until sub-animation 0 finishes, up to 60 frames.
			Assert.True(GameRunner.StepUntil(() => context.GetSubAnimationPlayer(0).Finished(), 60));
			GameRunner.TapOn("MenuLayerHUDContext", "Option" + index);
			GameRunner.Step(10);
		}

		internal static MenuOptionBuildMenuItem OpenBuildMenuAt(string id)
		{
			GameRunner.TapOn("MenuLayerHUDBuildMenu", "OpenCloseButton");
			GameRunner.Step(40);
			MenuLayerHUDBuildMenu menu = MenuLayerHUDBuildMenu.GetInstance();
			// When FindTab gives 1 for this id, the CategoryBG04 tab is tapped so the scroll panel
			// lists that item.
			if (menu.FindTab(id) == 1)
			{
				GameRunner.TapOn("MenuLayerHUDBuildMenu", "CategoryBG04");
				GameRunner.Step(40);
			}
			// First throws if the panel holds no item with this id, which ends the test at once.
			return menu.FindScrollPanel("Objects_Scroll_NULL").GetMenuOptions<MenuOptionBuildMenuItem>().First(item => item.m_CurrentObjectID == id);
		}

		/// <summary>
		/// Drags a build menu item out onto the ground at a point of the world.
		/// </summary>
		internal static Building Place(string id, Vector3 world)
		{
			MenuOptionBuildMenuItem item = OpenBuildMenuAt(id);
			// Starts on the item's image in the build menu layer's space and ends on the world
			// point's screen position, over 20 steps.
			GameRunner.Drag(GameRunner.ScreenOf(MenuRoot.Instance().GetMenuLayer("MenuLayerHUDBuildMenu"), item.m_Image), GameRunner.ScreenOf(world), 20);
			GameRunner.Step(5);
			// The building is found by id, not taken from the drag, so a refused placement gives
			// null here.
			return Find(id);
		}

		internal static JObject SavedBuilding(string id)
		{
			// Writes the current world to disk first, so the record read back matches the live
			// state.
			GameWorld.GetInstance().ForceSaveNow();
			MD5TextFile file = new MD5TextFile();
			file.LoadData(Path.Combine(Application.persistentDataPath, "GameWorldSave9.dat"));
			JToken buildings = SaveGameFormat.GetProperty(JObject.Parse(file.GetData()), "Buildings");
			// Records are matched by DatabaseID; First throws when no saved building has it.
			return (JObject)buildings.First(b => (string)SaveGameFormat.GetProperty(b, "DatabaseID") == id);
		}

		/// <summary>
		/// The build menu item's upgrade button, then the upgrade page's button.
		/// </summary>
		internal static void StartUpgrading(string id)
		{
			MenuOptionBuildMenuItem item = OpenBuildMenuAt(id);
			// The upgrade button's screen point comes from the build menu layer, which
			// OpenBuildMenuAt has just opened.
			Vector2 button = GameRunner.ScreenOf(MenuRoot.Instance().GetMenuLayer("MenuLayerHUDBuildMenu"), item.m_UpgradeButton);
			GameRunner.Tap(button.x, button.y);
			// Waits up to 120 frames for the Upgrade page, then 20 more frames before its button
			// is tapped.
			Assert.True(GameRunner.StepUntilPage("Upgrade", 120));
			GameRunner.Step(20);
			GameRunner.TapOn("MenuLayerHUDUpgrade", "Upgrade_Null");
			GameRunner.Step(10);
		}

		[Fact]
		public void J4_ABuildingDraggedOntoFreeGroundIsPaidBuiltAndGivesXp()
		{
			GameRunner.StartPastTutorial();
			Economy economy = Economy.Instance();
			int wood = economy.GetResourceAmount("Wood");
			int xp = economy.Xp;

			Building fire = Place("CampFire", new Vector3(3f, 1f, -3f));
			Assert.NotNull(fire);
			// Placing starts construction at once, so the state is Building rather than Idle.
			Assert.Equal(Building.BuildState.eBuildState_Building, fire.GetBuildState());
			// The camp fire costs 5 wood; with 20 wood before, 15 remain.
			Assert.Equal(wood - 5, economy.GetResourceAmount("Wood"));
			Assert.True(fire.WorkersAllocated > 0);

			// Construction ends in a waiting-for-harvest state; only the tap below moves it to
			// Idle.
			Assert.True(GameRunner.StepUntil(() => fire.GetBuildState() == Building.BuildState.eBuildState_BuildCompleteWaitingForHarvest, 900));
			TapBuilding(fire);
			Assert.Equal(Building.BuildState.eBuildState_Idle, fire.GetBuildState());
			// XP is checked over up to 300 frames, so it may arrive some frames after the tap, as
			// 20 above the starting value.
			Assert.True(GameRunner.StepUntil(() => economy.Xp == xp + 20, 300));
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void J5_AnUpgradeIsPaidAndRaisesTheLevelWhenItsTimerEnds()
		{
			GameRunner.StartPastTutorial();
			int coins = Economy.Instance().Coins;
			StartUpgrading("Store");
			Building store = Find("Store");
			Assert.Equal(Building.BuildState.eBuildState_Upgrading, store.GetBuildState());
			// Starting the upgrade takes 250 coins straight away, before the timer runs.
			Assert.Equal(coins - 250, Economy.Instance().Coins);

			Assert.True(GameRunner.StepUntil(() => store.GetBuildState() == Building.BuildState.eBuildState_UpgradeCompleteWaitingForHarvest, 6000));
			// The level stays 1 while the finished upgrade waits for harvest.
			Assert.Equal(1, store.GetLevel());
			TapBuilding(store);
			Assert.Equal(2, store.GetLevel());
			// The saved record has to agree with the live level after the harvest tap.
			Assert.Equal(2, (int)SaveGameFormat.GetProperty(SavedBuilding("Store"), "level"));
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void J6_ABuildingHeldThenDraggedMovesTurnsAndIsSavedThere()
		{
			GameRunner.StartPastTutorial();
			Building shelter = Find("Shelter1");
			Vector3 start = shelter.transform.position;
			float rotation = shelter.GetAssetRotation();

			// Slowly enough that the finger is still when the long press takes the building up,
			// and rests on each cell long enough for the building to turn.
			Vector2 from = GameRunner.ScreenOf(start);
			// 300 steps for a move of about 135 pixels.
			GameRunner.Drag(from, from + new Vector2(100f, -90f), 300);
			GameRunner.Step(10);

			Assert.NotEqual(start, shelter.transform.position);
			Assert.NotEqual(rotation, shelter.GetAssetRotation());
			JObject saved = SavedBuilding("Shelter1");
			// The saved position and turn must match the live building exactly, float for float.
			Assert.Equal(shelter.transform.position.x, (float)SaveGameFormat.GetProperty(saved, "XPos"));
			Assert.Equal(shelter.transform.position.z, (float)SaveGameFormat.GetProperty(saved, "ZPos"));
			Assert.Equal(shelter.GetAssetRotation(), (float)SaveGameFormat.GetProperty(saved, "AssetRotationY"));
		}

		[Fact]
		public void J7_AnObstacleIsClearedWithItsToolAndADecorationIsSold()
		{
			GameRunner.StartPastTutorial();
			Economy economy = Economy.Instance();
			int coins = economy.Coins;
			Building fence = Place("FenceWall", new Vector3(3f, 1f, -3f));
			// The fence costs 5 coins; selling it below returns 3, so the test expects a net loss
			// of 2.
			Assert.Equal(coins - 5, economy.Coins);
			GameRunner.Step(30);
			TapBuilding(fence);
			TapContext(fence, "SellDecor");
			Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerGenericPopup"));
			// Button01_001 confirms the sale on the generic popup.
			GameRunner.TapOn("MenuLayerGenericPopup", "Button01_001");
			GameRunner.Step(5);
			Assert.True(fence == null);
			Assert.Equal(coins - 5 + 3, economy.Coins);

			Building tree = Find("ATree_1x1");
			TapBuilding(tree);
			// With no axe the removal is refused.
			TapContext(tree, "Remove");
			Assert.Equal(Building.BuildState.eBuildState_Idle, tree.GetBuildState());

			// One axe is granted so the second Remove is accepted.
			economy.ModifyResourceAmount("Axe", 1);
			TapContext(tree, "Remove");
			Assert.Equal(Building.BuildState.eBuildState_Removing, tree.GetBuildState());
			Assert.True(GameRunner.StepUntil(() => tree.GetBuildState() == Building.BuildState.eBuildState_RemoveCompleteWaitingForHarvest, 2400));
			TapBuilding(tree);
			// The removal is only finished by the CompleteRemoval context button, after which the
			// tree is gone.
			TapContext(tree, "CompleteRemoval");
			Assert.True(tree == null);
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void J13_ADamagedBuildingIsRepairedToFullHp()
		{
			GameRunner.StartPastTutorial();
			Building shelter = Find("Shelter1");
			// 50 HP of damage is enough for a tap on the shelter to open the Repair menu rather
			// than its usual one.
			shelter.ApplyDamage(50f);
			TapBuilding(shelter);
			Assert.Equal("Repair", MenuRoot.Instance().GetCurrentMenuName());
			GameRunner.Step(20);
			GameRunner.TapOn("MenuLayerHUDRepair", "RepairButton");
			GameRunner.Step(5);
			Assert.True(shelter.IsBeingRepaired());
			// Repair runs over frames; up to 2400 are allowed before HP is compared with the
			// maximum.
			Assert.True(GameRunner.StepUntil(() => !shelter.IsBeingRepaired(), 2400));
			Assert.Equal(shelter.GetMaxHP(), shelter.GetHP());
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void J14_ATaskIsSpedUpForPremiumAndWithTooLittleTheStoreIsOffered()
		{
			GameRunner.StartPastTutorial();
			Economy economy = Economy.Instance();
			economy.ModifyResourceAmount("Axe", 1);
			Building tree = Find("ATree_1x1");
			TapBuilding(tree);
			TapContext(tree, "Remove");
			// SpeedUp is offered on the tree's context once Remove has started the task.
			TapContext(tree, "SpeedUp");
			Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerSpeedUpPopup"));
			GameRunner.Step(20);

			// With no premium currency the speed-up is refused: the IAP store opens and the
			// removal keeps running.
			economy.Premium = 0;
			GameRunner.TapOn("MenuLayerSpeedUpPopup", "SpeedUpButton");
			Assert.True(GameRunner.StepUntil(() => MenuRoot.Instance().GetCurrentMenuName() == "IAP", 60));
			Assert.Equal(Building.BuildState.eBuildState_Removing, tree.GetBuildState());

			economy.Premium = 20;
			GameRunner.TapOn("MenuLayerSpeedUpPopup", "SpeedUpButton");
			GameRunner.Step(5);
			// With 20 premium the speed-up goes through and costs 1 here, leaving 19 and the
			// removal complete.
			Assert.Equal(19, economy.Premium);
			Assert.Equal(Building.BuildState.eBuildState_RemoveCompleteWaitingForHarvest, tree.GetBuildState());
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void J38_TheTaskMenuListsTheRunningTasksAndSpeedsOneUp()
		{
			GameRunner.StartPastTutorial();
			StartUpgrading("Store");
			GameRunner.TapOn("MenuLayerHUD", "TaskMenuButton");
			Assert.True(GameRunner.StepUntilPage("Tasks", 120));
			// Assert.Single fails unless the Store upgrade is the only running task, and returns
			// that task.
			MenuLayerTaskMenu.TaskData task = Assert.Single(MenuLayerTaskMenu.GetTaskData());
			Assert.Equal(Find("Store"), task.m_BuildingHandle);
			int premium = Economy.Instance().Premium;

			GameRunner.Step(20);
			GameRunner.TapOn("MenuLayerTaskMenu", "Task0");
			// The cost is taken from the task data the menu listed, not from a fixed figure.
			Assert.Equal(premium - task.m_PremiumCost, Economy.Instance().Premium);
			Assert.Equal(Building.BuildState.eBuildState_UpgradeCompleteWaitingForHarvest, Find("Store").GetBuildState());
			Assert.True(GameRunner.StepUntil(() => MenuRoot.Instance().GetCurrentMenuName() == "HUD", 120));
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void PlacementIsRefusedOnOccupiedUnevenOrUnbuildableGround()
		{
			GameRunner.EnsureStarted();
			GameWorld world = GameWorld.GetInstance();
			Vector2 size = new Vector2(2f, 2f);
			// A 2 by 2 footprint on free ground at (3, 0, -3) is accepted; the same footprint on
			// the Store is refused as occupied.
			Assert.Equal(GameWorld.CanPlaceBuildingResult.eCanPlace, world.CanPlaceBuilding(new Vector3(3f, 0f, -3f), size));
			Assert.Equal(GameWorld.CanPlaceBuildingResult.eOccupiedSpace, world.CanPlaceBuilding(Find("Store").transform.position, size));
			// Half on the island and half in the sea, then all in the sea.
			Assert.Equal(GameWorld.CanPlaceBuildingResult.eGroundNotFlat, world.CanPlaceBuilding(new Vector3(0f, 0f, -36f), size));
			// Entirely in the sea, the footprint is out of bounds rather than uneven.
			Assert.Equal(GameWorld.CanPlaceBuildingResult.eOutOfBounds, world.CanPlaceBuilding(new Vector3(0f, 0f, -50f), size));
		}

		[Fact]
		public void ABuildThePlayerCannotPayForOffersTheExchangeAndIsNotStarted()
		{
			GameRunner.StartPastTutorial();
			// Subtracts the whole current amount, leaving exactly zero wood.
			Economy.Instance().ModifyResourceAmount("Wood", -Economy.Instance().GetResourceAmount("Wood"));
			Building fire = Place("CampFire", new Vector3(3f, 1f, -3f));
			Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerExchangePopup"));
			GameRunner.Step(20);
			// One close ends it: the refused building is not confirmed again as it goes.
			GameRunner.TapOn("MenuLayerExchangePopup", "Exit_Null");
			GameRunner.Step(60);
			Assert.False(MenuRoot.Instance().IsPopupShown("MenuLayerExchangePopup"));
			// The refused camp fire is gone and no wood was spent.
			Assert.Null(Find("CampFire"));
			Assert.Equal(0, Economy.Instance().GetResourceAmount("Wood"));
			// Exactly one buildStarted event for CampFire is recorded.
			Assert.Single(OnlineJobsTests.Events(), e => (string)e["eventName"] == "buildStarted" && (string)e["eventParams"]["buildingName"] == "CampFire");
		}

		[Fact]
		public void TheTechTreeGatesByCapLevelAndPrerequisiteBuilding()
		{
			GameRunner.StartPastTutorial();
			TechTree tree = TechTree.Instance();
			// The reason is passed by ref, so it is reset to eNone before each call that writes
			// one.
			TechTree.PreReqFailure.Reason reason = TechTree.PreReqFailure.Reason.eNone;
			Assert.False(tree.IsBuildingAvailbleForPurchase(EconomyDatabase.Instance().GetEntry("Store", 1), ref reason));
			Assert.Equal(TechTree.PreReqFailure.Reason.eHardCapped, reason);
			reason = TechTree.PreReqFailure.Reason.eNone;
			// A fresh PreReqFailure is made for each prerequisite check, so an earlier result
			// cannot carry over.
			TechTree.PreReqFailure failure = new TechTree.PreReqFailure();
			Assert.False(tree.HasBuildingMetPrerequisites(EconomyDatabase.Instance().GetEntry("Workshop", 1), ref failure));
			Assert.Equal(TechTree.PreReqFailure.Reason.eBuildingMissing, failure.GetReason());
			failure = new TechTree.PreReqFailure();
			Assert.False(tree.HasBuildingMetPrerequisites(EconomyDatabase.Instance().GetEntry("FlowerPot", 1), ref failure));
			Assert.Equal(TechTree.PreReqFailure.Reason.eNotEnoughXp, failure.GetReason());
			reason = TechTree.PreReqFailure.Reason.eNone;
			// The camp fire meets every gate.
			Assert.True(tree.IsBuildingAvailbleForPurchase(EconomyDatabase.Instance().GetEntry("CampFire", 1), ref reason));
		}

		[Fact]
		public void SpeedingUpCostsLessPerMinuteTheLongerTheWait()
		{
			GameRunner.EnsureStarted();
			Economy economy = Economy.Instance();
			// Worked figures: 0 seconds costs 0, 60 costs 1 and 61 costs 2, so one second past a
			// step adds a unit; a full hour costs 13 and 3601 seconds 14, far under one per
			// minute.
			Assert.Equal(0, economy.ConvertTimeToPremium(0));
			Assert.Equal(1, economy.ConvertTimeToPremium(60));
			Assert.Equal(2, economy.ConvertTimeToPremium(61));
			Assert.Equal(13, economy.ConvertTimeToPremium(3600));
			Assert.Equal(14, economy.ConvertTimeToPremium(3601));
		}
	}
}
