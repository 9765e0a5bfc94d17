using System;
using System.Collections.Generic;
using System.Linq;
using Jet.Menus;
using Jet.SVG;
using UnityEngine;
using Xunit;
using static GameTests.BuildingJobsTests;
using static GameTests.ResourceJobsTests;
using static GameTests.SettingsJobsTests;

namespace GameTests
{
	/// <summary>
	/// J17 J18 J19 J25 J27 J36: the quest board, the tutorial, the level-up with its story, the camp's
	/// well-being, the achievements and the characters' chatter, driven by taps on a new camp.
	/// </summary>
	public class CampJobsTests
	{
		static readonly string[] Bubbles = { "Narrator_NULL", "Objective_NULL", "TutorialBottom_NULL", "TutorialLeft_NULL", "TutorialRight_NULL" };

		/// <summary>
		/// The text of each message tapped.
		/// </summary>
		static readonly List<string> Read = new List<string>();

		/// <summary>
		/// Steps until the condition holds, tapping each tutorial or story message as it shows and
		/// closing a level-up; with no message left, the action (what the step asks for) is done
		/// every two seconds.
		/// </summary>
		static void ReadMessagesUntil(Func<bool> condition, int maxFrames, Action act = null)
		{
			MenuLayer messages = MenuRoot.Instance().GetMenuLayer("MenuLayerMessage");
			int idle = 0;
			Assert.True(GameRunner.StepUntil(() =>
			{
				string shown = Bubbles.FirstOrDefault(name => messages.GetSVGResource().Find(name).IsVisible());
				if (shown != null)
				{
					Read.Add(messages.GetSVGResource().FindText(shown.Replace("_NULL", "_Text")).GetText());
					GameRunner.TapOn("MenuLayerMessage", shown);
				}
				else if (GameRunner.StepUntilPage("LevelUp", 0))
				{
					GameRunner.Step(20);
					GameRunner.TapOn("MenuLayerHUDLevelUp", "CloseButton");
				}
				else if (act != null && MenuLayerMessage.GetMessageQueueCount() == 0 && ++idle % 60 == 0 && !condition())
				{
					act();
				}
				return condition();
			}, maxFrames), "the step did not end");
		}

		/// <summary>
		/// Taps the quest board's first card, on its left side: a complete quest is claimed.
		/// </summary>
		static void TapFirstCard()
		{
			MenuLayer board = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDQuestBoard");
			MenuOption card = board.m_MenuOptions.First(o => o.GetName() == "Quest0");
			card.GetBounds(out Vector2 tl, out Vector2 br);
			Vector3 point = board.SVGSpaceToScreenSpace(new Vector2(tl.x + 20f, (tl.y + br.y) * 0.5f));
			GameRunner.Tap(point.x * Screen.width, point.y * Screen.height);
		}

		/// <summary>
		/// Swipes the camera until the point of the world shows near the middle of the screen.
		/// </summary>
		static Vector3 PanTo(Vector3 world)
		{
			Vector2 middle = new Vector2(Screen.width, Screen.height) * 0.5f;
			for (int i = 0; i < 8 && (GameRunner.ScreenOf(world) - middle).magnitude > 150f; i++)
			{
				Vector2 swipe = middle - GameRunner.ScreenOf(world);
				GameRunner.Drag(middle, middle + swipe * Mathf.Min(1f, 300f / swipe.magnitude), 20);
				GameRunner.Step(30);
			}
			return world;
		}

		/// <summary>
		/// A new camp's tutorial, each step done as it asks: the intro, the camera, the camp fire, the
		/// stream and its water, the first quest, the forest, the workshop and its axe, the kitchen
		/// and its fish, the hand-over and its message. Its end is saved: the camp loads again past it.
		/// </summary>
		[Fact]
		public void J18_ANewCampsTutorialRunsThroughItsStepsToItsEndAndIsSaved()
		{
			GameRunner.NewDataFolder();
			GameRunner.Start();
			MenuRoot root = MenuRoot.Instance();
			QuestManager quests = QuestManager.Instance();
			Assert.True(GameRunner.StepUntilPage("LanguageSelect", 300));
			GameRunner.Step(10);
			try
			{
				GameRunner.TapOn("MenuLayerLanguageSelect", "English_Null");
				GameRunner.Step(5);
				GameRunner.TapOn("MenuLayerLanguageSelect", "Confirm_Null");
				Assert.True(GameRunner.StepUntil(() => root.IsPopupShown("MenuLayerGenericPopup"), 300));
				GameRunner.Step(20);
				GameRunner.TapOn("MenuLayerGenericPopup", "Button");
				ReadMessagesUntil(() => quests.IsQuestComplete("TutorialIntro"), 3000);

				GameRunner.Step(30);
				GameRunner.Drag(new Vector2(300f, 400f), new Vector2(700f, 400f), 20);
				GameRunner.Step(30);
				// Two fingers turned 120 degrees about the centre of the screen.
				for (int i = 0; i <= 31; i++)
				{
					Vector2 arm = new Vector2(Mathf.Cos(i * 4f * Mathf.Deg2Rad), Mathf.Sin(i * 4f * Mathf.Deg2Rad)) * 100f;
					TouchPhase phase = i == 0 ? TouchPhase.Began : i == 31 ? TouchPhase.Ended : TouchPhase.Moved;
					Input.SetTouches(new Touch(0, new Vector2(512f, 384f) + arm, phase), new Touch(1, new Vector2(512f, 384f) - arm, phase));
					Frame.Step(1f / 30f);
				}
				Assert.True(GameRunner.StepUntil(() => quests.IsQuestComplete("TutorialControls") && quests.GetElementVisibility(UIElement.eBuild_OpenClose), 600));

				Building fire = Place("CampFire", new Vector3(12f, 1f, 3f));
				Assert.True(GameRunner.StepUntil(() => fire.GetBuildState() == Building.BuildState.eBuildState_BuildCompleteWaitingForHarvest, 900));
				TapBuilding(fire);
				ReadMessagesUntil(() => quests.IsQuestComplete("TutorialBuildMenu"), 600);

				// Only the slot of all the free people is offered.
				ReadMessagesUntil(() => root.GetCurrentMenuName() == "Harvest", 1200, () => TapBuilding(Find("Stream")));
				SendPeople(5);
				ReadMessagesUntil(() => quests.IsQuestComplete("TutorialHarvestStream"), 600);
				ClaimAtStore("Water", 3000);
				ReadMessagesUntil(() => quests.IsQuestComplete("TutorialReturnHarvest"), 600);

				ReadMessagesUntil(() => root.GetCurrentMenuName() == "Quests", 1200, () => TapBuilding(fire));
				int wait = 0;
				ReadMessagesUntil(() => ++wait > 60, 120);
				TapFirstCard();
				ReadMessagesUntil(() => quests.IsQuestComplete("TutorialCompleteQuest"), 600);

				ReadMessagesUntil(() => root.GetCurrentMenuName() == "Harvest", 1200, () => TapBuilding(Find("Forest")));
				SendPeople(5);
				ReadMessagesUntil(() => quests.IsQuestComplete("TutorialHarvestForest"), 3000);
				ClaimAtStore("Wood", 3000);

				// The workshop and its axe, then the kitchen and its fish: each built where the camera is
				// swiped to, collected, and its first recipe queued.
				void BuildAt(string id, Vector3 world)
				{
					ReadMessagesUntil(() => Find(id) != null, 1200, () => Place(id, PanTo(world)));
					Assert.True(GameRunner.StepUntil(() => Find(id).GetBuildState() == Building.BuildState.eBuildState_BuildCompleteWaitingForHarvest, 1500));
					TapIndicator(i => i.m_Building == Find(id));
				}
				foreach ((string id, float x, string craftStep) in new[] { ("Workshop", 14f, "TutorialWorkshopCrafting"), ("Kitchen", 20f, "TutorialKitchenCraftin") })
				{
					BuildAt(id, new Vector3(x, 1f, -4f));
					ReadMessagesUntil(() => quests.IsQuestComplete("TutorialBuild" + id), 600);
					ReadMessagesUntil(() => root.GetCurrentMenuName() == "Crafting", 1200, () => TapBuilding(Find(id)));
					QueueFirstRecipe();
					ReadMessagesUntil(() => quests.IsQuestComplete(craftStep), 3000);
				}
				// The hand-over waits for the next quest done: the wood quest is claimed and the field
				// that the next one asks for is built.
				ReadMessagesUntil(() => root.GetCurrentMenuName() == "Quests", 1200, () => TapBuilding(fire));
				GameRunner.Step(60);
				TapFirstCard();
				GameRunner.TapOn("MenuLayerHUDQuestBoard", "Exit_Null");
				Assert.True(GameRunner.StepUntilPage("HUD", 120));
				BuildAt("Field", new Vector3(20f, 1f, 4f));
				ReadMessagesUntil(() => quests.IsTutorialComplete(), 600);
				Assert.Contains(DictionaryManager.GetPhraseFromDefultDictionary("TutorialHandOver"), Read);
				Assert.Empty(GameRunner.Errors);

				GameWorld.GetInstance().ForceSaveNow();
				GameRunner.Start();
				Assert.True(QuestManager.Instance().IsTutorialComplete());
			}
			finally
			{
				// The profile is the process's: the language is unset again for the tests that start
				// a camp afresh.
				PlayerProfile.Instance().SetLangauge(PlayerProfile.Language.eNotSet);
			}
		}

		[Fact]
		public void J17_AGatherQuestClaimedOnTheBoardHandsTheItemsOverAndPaysItsRewards()
		{
			GameRunner.StartPastTutorial();
			Economy economy = Economy.Instance();
			Building fire = Place("CampFire", new Vector3(3f, 1f, -3f));
			Assert.True(GameRunner.StepUntil(() => fire.GetBuildState() == Building.BuildState.eBuildState_BuildCompleteWaitingForHarvest, 900));
			TapBuilding(fire);
			MenuRoot.Instance().StartMenu("HUD");
			GameRunner.Step(60);

			// The first quest asks for five water.
			economy.ModifyResourceAmount("Water", 5);
			int coins = economy.Coins;
			int xp = economy.Xp;
			TapBuilding(fire);
			Assert.True(GameRunner.StepUntilPage("Quests", 120));
			GameRunner.Step(60);
			TapFirstCard();
			GameRunner.Step(30);

			Assert.True(QuestManager.Instance().IsQuestComplete("CampFire001"));
			Assert.Equal(0, economy.GetResourceAmount("Water"));
			Assert.Equal(coins + 20, economy.Coins);
			Assert.True(GameRunner.StepUntil(() => economy.Xp == xp + 20, 300));
			Assert.Contains(QuestManager.Instance().GetActiveQuests(), q => q.Data.m_Id == "CampFire002");
			Assert.Empty(GameRunner.Errors);
		}

		/// <summary>
		/// Quests are offered by XP level and prerequisite and scale what they ask and pay with the
		/// level, a fixed figure winning; a quest dismissed on the board leaves the cooldown in its
		/// place.
		/// </summary>
		[Fact]
		public void QuestsFollowLevelAndPrerequisiteScaleWithTheLevelAndADismissedOneIsReplaced()
		{
			GameRunner.StartPastTutorial();
			QuestManager quests = QuestManager.Instance();
			Assert.Contains(quests.GetActiveQuests(), q => q.Data.m_Id == "CampFire001");
			// The next waits for the first; the fish quest for level 2.
			Assert.DoesNotContain(quests.GetActiveQuests(), q => q.Data.m_Id == "CampFire002" || q.Data.m_Id == "CampFireGatherFish");

			QuestData fish = QuestDatabase.Instance().GetCampfireQuestById("CampFireGatherFish");
			Assert.Equal(6, fish.CalculateQuantityNeeded(5));
			Assert.Equal(30, fish.CalculateQuantityNeeded(40));
			Assert.Equal(25, fish.CalculateRewardXp(5));
			Assert.Equal(20, QuestDatabase.Instance().GetCampfireQuestById("CampFire001").CalculateRewardXp(5));

			// Quests can be dismissed from XP level 3.
			Build("CampFire", new Vector3(3f, 1f, -3f), 900);
			Economy.Instance().AwardXP(300);
			ReadMessagesUntil(() => Economy.Instance().XpLevelTruncated == 3 && MenuRoot.Instance().GetCurrentMenuName() == "HUD" && MenuLayerMessage.GetMessageQueueCount() == 0, 1200);
			TapBuilding(Find("CampFire"));
			Assert.True(GameRunner.StepUntilPage("Quests", 120));
			GameRunner.Step(60);
			string dismissed = MenuLayerHUDQuestBoard.GetSortedQuests()[0].m_QuestData.Data.m_Id;
			float canceled = Jet.Singleton<StatsManager>.Instance().GetStat("QuestCanceled");
			MenuLayer board = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDQuestBoard");
			SVGEntity card = board.GetSVGResource().Find("Quest0");
			Vector2 discard = GameRunner.ScreenOf(board, card.Find(card, "Discard_Null", typeof(SVGEntity)) as SVGEntity);
			GameRunner.Tap(discard.x, discard.y);
			Assert.True(GameRunner.StepUntil(() => MenuRoot.Instance().IsPopupShown("MenuLayerGenericPopup"), 60));
			GameRunner.Step(20);
			GameRunner.TapOn("MenuLayerGenericPopup", "Button01_001");
			GameRunner.Step(10);
			Assert.DoesNotContain(quests.GetActiveQuests(), q => q.Data.m_Id == dismissed);
			Assert.Contains(quests.GetActiveQuests(), q => q.Data.m_Id == "QuestUnavailableBlurb");
			Assert.Equal(canceled + 1f, Jet.Singleton<StatsManager>.Instance().GetStat("QuestCanceled"));
		}

		[Fact]
		public void J19_XpPastTheThresholdOpensTheLevelUpAndClosingItTellsTheLevelsStory()
		{
			GameRunner.StartPastTutorial();
			Economy economy = Economy.Instance();
			int coins = economy.Coins;
			int premium = economy.Premium;
			economy.AwardXP(100);
			Assert.True(GameRunner.StepUntilPage("LevelUp", 300));
			// The XP table's level 2 rewards.
			Assert.Equal(coins + 100, economy.Coins);
			Assert.Equal(premium + 2, economy.Premium);

			GameRunner.Step(20);
			GameRunner.TapOn("MenuLayerHUDLevelUp", "CloseButton");
			MenuLayer messages = MenuRoot.Instance().GetMenuLayer("MenuLayerMessage");
			Assert.True(GameRunner.StepUntil(() => messages.GetSVGResource().Find("Narrator_NULL").IsVisible(), 300));
			Assert.Equal(MenuLayerMessage.GetPhrase("Story2_1"), messages.GetSVGResource().FindText("Narrator_Text").GetText());
			Assert.Empty(GameRunner.Errors);
		}

		/// <summary>
		/// Storm damage left on the camp's buildings pulls the well-being down a level, and the camp
		/// status page, opened from the camp fire, shows the new figure and the fire of its level.
		/// </summary>
		[Fact]
		public void J25_TheCampsStateSetsItsWellBeingAndTheCampStatusShowsItWithTheFiresLevel()
		{
			GameRunner.StartPastTutorial();
			StatsManager stats = Jet.Singleton<StatsManager>.Instance();
			Build("CampFire", new Vector3(3f, 1f, -3f), 900);
			Building fire = Find("CampFire");
			GameRunner.Step(30);
			float before = stats.GetWellBeing();

			foreach (Building building in GameWorld.GetInstance().GetDamageableBuildings().Where(b => b != fire))
			{
				building.ApplyDamage(building.GetHP() - 1f);
			}
			GameRunner.Step(30);
			float wellBeing = stats.GetWellBeing();
			Assert.True(wellBeing < before);
			Assert.NotEqual(CampFireDatabase.Instance().GetLevelData(before).m_ID, CampFireDatabase.Instance().GetLevelData(wellBeing).m_ID);

			TapBuilding(fire);
			Assert.True(GameRunner.StepUntilPage("Quests", 120));
			TapContext(fire, "CampStatus");
			Assert.True(GameRunner.StepUntilPage("CampStatus", 120));
			MenuLayer status = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDCampStatus");
			Assert.Equal(Mathf.RoundToInt(wellBeing) + "%", status.GetSVGResource().FindText("VAR_Wellbeing").GetText());
			Assert.Equal(CampFireDatabase.Instance().GetLevelData(wellBeing).m_UIImage, status.GetSVGResource().FindImage("Fire_WellbeingImage").GetTexturePath());
			Assert.Empty(GameRunner.Errors);
		}

		/// <summary>
		/// The well-being bands: the share of people at work, the camp's repair, and the gathering at
		/// the fire, which counts nobody at work and adds its bonus.
		/// </summary>
		[Fact]
		public void WellBeingFollowsThePeopleAtWorkTheRepairsAndTheGathering()
		{
			GameRunner.StartPastTutorial();
			StatsManager stats = Jet.Singleton<StatsManager>.Instance();
			Build("CampFire", new Vector3(12f, 1f, 3f), 900);
			MenuRoot.Instance().StartMenu("HUD");
			GameRunner.Step(60);
			PanTo(Find("Stream").transform.position);
			float idle = stats.GetWellBeing();
			TapBuilding(Find("Stream"));
			SendPeople(3);
			GameRunner.Step(50);
			// Three of five at work: the 0.6 band's +5 instead of the 0 band's -10.
			Assert.Equal(idle + 15f, stats.GetWellBeing());

			CampFire.GetInstance().SetGatherAtFire(true);
			GameRunner.Step(50);
			// Gathered: nobody counts as at work, and the bonus is added.
			Assert.Equal(idle + 10f, stats.GetWellBeing());
			CampFire.GetInstance().SetGatherAtFire(false);

			Building shelter = Find("Shelter1");
			shelter.ApplyDamage(shelter.GetHP() * 0.5f);
			GameRunner.Step(50);
			// Short of whole but above three quarters: the repair band drops from +5 to 0.
			Assert.Equal(idle + 10f, stats.GetWellBeing());
		}

		/// <summary>
		/// A character's bubble shows over the camp; tapping it tells the message and gives its XP.
		/// </summary>
		[Fact]
		public void J36_ACharactersMessageBubbleTappedTellsItsMessageAndGivesItsXp()
		{
			GameRunner.StartPastTutorial();
			Economy economy = Economy.Instance();
			Build("CampFire", new Vector3(3f, 1f, -3f), 900);
			MenuLayer indicators = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDProgressIndicators");
			Assert.True(GameRunner.StepUntil(() => indicators.GetSVGResource().Find("MessageBubble").IsVisible(), 2400));
			GameRunner.Step(10);
			int xp = economy.Xp;
			GameRunner.TapOn("MenuLayerHUDProgressIndicators", "MessageBubble");

			GameAlertManager.Alert alert = Jet.Singleton<GameAlertManager>.Instance().GetAllSessionAlerts().Last();
			Assert.Contains(GameWorld.GetInstance().GetPeopleManager().GetAllPeople(), person => person.Name == alert.m_Title);
			Assert.NotEmpty(alert.m_Message);
			Assert.True(GameRunner.StepUntil(() => economy.Xp == xp + 1, 300));
			Assert.Contains("\"chatterRead\"", System.IO.File.ReadAllText(System.IO.Path.Combine(Application.persistentDataPath, "ddna-events.jsonl")));
		}

		[Fact]
		public void J27_AStatAtItsStarTargetLetsTheStarBeClaimedForItsPremium()
		{
			GameRunner.StartPastTutorial();
			int premium = Economy.Instance().Premium;
			// The first achievement's first star: five quests completed.
			Jet.Singleton<StatsManager>.Instance().AddToStat("QuestComplete", 5f);
			GameRunner.Step(30);
			OpenFromHUD("Achievements_Button", "Achievements");
			GameRunner.TapOn("MenuLayerHUDAchievements", "Achievement0");
			GameRunner.Step(10);
			Assert.Equal(premium + 5, Economy.Instance().Premium);
			// A star is claimed once.
			GameRunner.TapOn("MenuLayerHUDAchievements", "Achievement0");
			GameRunner.Step(10);
			Assert.Equal(premium + 5, Economy.Instance().Premium);
			Assert.Empty(GameRunner.Errors);
		}
	}
}
