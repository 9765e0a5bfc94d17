using System.Linq;
using Jet.Menus;
using UnityEngine;
using Xunit;
using static GameTests.BuildingJobsTests;

namespace GameTests
{
	/// <summary>
	/// J17, J19 and J27: the quest board, the level-up with its story and the achievements, driven
	/// by taps on a new camp.
	/// </summary>
	public class CampJobsTests
	{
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
			MenuLayer board = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDQuestBoard");
			MenuOption card = board.m_MenuOptions.First(o => o.GetName() == "Quest0");
			card.GetBounds(out Vector2 tl, out Vector2 br);
			Vector3 point = board.SVGSpaceToScreenSpace(new Vector2(tl.x + 20f, (tl.y + br.y) * 0.5f));
			GameRunner.Tap(point.x * Screen.width, point.y * Screen.height);
			GameRunner.Step(30);

			Assert.True(QuestManager.Instance().IsQuestComplete("CampFire001"));
			Assert.Equal(0, economy.GetResourceAmount("Water"));
			Assert.Equal(coins + 20, economy.Coins);
			Assert.True(GameRunner.StepUntil(() => economy.Xp == xp + 20, 300));
			Assert.Contains(QuestManager.Instance().GetActiveQuests(), q => q.Data.m_Id == "CampFire002");
			Assert.Empty(GameRunner.Errors);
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

		[Fact]
		public void J27_AStatAtItsStarTargetLetsTheStarBeClaimedForItsPremium()
		{
			GameRunner.StartPastTutorial();
			int premium = Economy.Instance().Premium;
			// The first achievement's first star: five quests completed.
			Jet.Singleton<StatsManager>.Instance().AddToStat("QuestComplete", 5f);
			GameRunner.Step(30);
			GameRunner.TapOn("MenuLayerHUD", "Notifications_Button");
			GameRunner.Step(30);
			GameRunner.TapOn("MenuLayerHUD", "Achievements_Button");
			Assert.True(GameRunner.StepUntilPage("Achievements", 120));
			GameRunner.Step(20);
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
