/*
 * Loads each game database and checks one or two lookups against known rows of its shipped data.
 * The economy and chatter checks call EnsureStarted first, so the running world is up before those
 * databases load.
 */
using System;
using System.Linq;
using Xunit;

namespace GameTests
{
	/// <summary>
	/// Each database loads its shipped file through its own loader and answers a lookup. Each test
	/// uses a fresh instance, since a database drops its raw rows once it has parsed them.
	/// </summary>
	public class DatabaseTests
	{
		static T Fresh<T>()
		{
			// Passing true lets Activator use a non-public parameterless constructor, so a
			// separate instance is built even for a type whose constructor is hidden.
			return (T)Activator.CreateInstance(typeof(T), true);
		}

		[Fact]
		public void JsonDatabasesHoldBuildingsAndCharacters()
		{
			ObjectDatabase objects = Fresh<ObjectDatabase>();
			objects.LoadDatabase();
			Assert.Equal("Prefabs/Buildings/Store", (string)objects.GetBuildingData("Store")["BuildingType"]);
			Assert.NotEmpty(objects.BuildMenuData()["Categories"]);

			CharacterDatabase characters = Fresh<CharacterDatabase>();
			characters.LoadDatabase();
			// With three IDs, this call, the two in the loop and the one in the assertion are
			// calls one to four, and the fourth must give the first ID again.
			string first = characters.GetNextCharacterID();
			for (int i = 1; i < characters.GetNumCharacterIDS(); i++)
			{
				characters.GetNextCharacterID();
			}
			Assert.Equal(first, characters.GetNextCharacterID());
			Assert.NotNull(characters.GetCharacterObject(first));
		}

		[Fact]
		public void EconomyDatabasesAnswerLookups()
		{
			// The economy rows take their harvest actions from the game's own harvest database.
			GameRunner.EnsureStarted();
			HarvestDatabase harvest = Fresh<HarvestDatabase>();
			harvest.LoadDatabase();
			// FetchWater, called with 1, must yield 5.
			Assert.Equal(5f, harvest.GetAction("FetchWater").GetAmountOnComplete(1));

			EconomyDatabase economy = Fresh<EconomyDatabase>();
			economy.LoadDatabase();
			// The Store entry looked up with 2 must allow 300 storage, and the reverse lookup
			// finds Stream as the building holding the FetchWater craft data.
			Assert.Equal(300, economy.GetEntry("Store", 2).m_StorageSpace);
			Assert.Equal("Stream", economy.FindBuildingWithCraftData("FetchWater"));

			CraftingDatabase crafting = Fresh<CraftingDatabase>();
			crafting.LoadDatabase();
			Assert.Equal("Axe", crafting.GetRecipeById("CraftAxe").m_ProductId);
			// Workshop must have exactly three recipes, so adding a row for it changes this count.
			Assert.Equal(3, crafting.GetBuildingRecipes("Workshop").Count);

			ScavengeDatabase scavenge = Fresh<ScavengeDatabase>();
			scavenge.LoadDatabase();
			Assert.Equal("Wood", scavenge.GetRewardData("ScavWood").m_Reward);

			DailyRewardDatabase daily = Fresh<DailyRewardDatabase>();
			daily.LoadDatabase();
			Assert.Equal(75, daily.GetDataForDay(2).GetCoins());

			ExperienceDatabase experience = Fresh<ExperienceDatabase>();
			experience.LoadDatabase();
			// Level 2 needs 100 XP and pays 100 coins.
			Assert.Equal(100, experience.GetXpThreshold(2));
			Assert.Equal(100, experience.GetReward(2).m_Coins);

			ResourceIconsDatabase icons = Fresh<ResourceIconsDatabase>();
			icons.LoadDatabase();
			Assert.Equal("ResourceIcon_Fish", icons.GetMapping("Fish"));
			ResourceXPDatabase xp = Fresh<ResourceXPDatabase>();
			xp.LoadDatabase();
			Assert.Equal(5f, xp.GetMapping("Water"));
			// A resource with no row falls back to 10, by this check.
			Assert.Equal(10f, xp.GetMapping("Unlisted"));
		}

		[Fact]
		public void StoreDatabasesAnswerLookups()
		{
			IAPDatabase iap = Fresh<IAPDatabase>();
			iap.LoadDatabase();
			Assert.Equal(250, iap.GetProductData("Premium2").m_PremiumReward);
			CoinPackDatabase coins = Fresh<CoinPackDatabase>();
			coins.LoadDatabase();
			// Any one pack granting 550 coins passes; order and the other packs are not checked.
			Assert.Contains(coins.GetProductData(), pack => pack.m_NumCoins == 550);
			OffersDatabase offers = Fresh<OffersDatabase>();
			offers.LoadDatabase();
			Assert.Equal(2, offers.GetOfferData().Count);
		}

		[Fact]
		public void QuestDatabasesAnswerLookups()
		{
			QuestDatabase quests = Fresh<QuestDatabase>();
			quests.LoadDatabase();
			Assert.Equal("Water", quests.GetCampfireQuestById("CampFire001").m_ItemNeeded);
			Assert.Equal("TutorialIntro", quests.GetTutorialQuests()[0].m_Id);

			StoryDatabase story = Fresh<StoryDatabase>();
			story.LoadDatabase();
			Assert.Equal("CampFire", story.GetStoryForLevel(2).m_BuildingFocus);

			AchievementsDatabase achievements = Fresh<AchievementsDatabase>();
			achievements.LoadDatabase();
			// The counts are compared as an ordered array, so 5, 25 and 100 must appear in that
			// order.
			Assert.Equal(new[] { 5, 25, 100 }, achievements.GetAchievements().First(a => a.m_ID == "ACH_QuestMaster").m_Counts);

			// Chatter depends on the camp's well-being, level and weather.
			GameRunner.EnsureStarted();
			CharacterMessageDatabase messages = Fresh<CharacterMessageDatabase>();
			messages.LoadDatabase();
			// Only a non-empty message is checked, not which one.
			Assert.False(string.IsNullOrEmpty(messages.GetMessage(new PeopleManager.Person(1))));
		}

		[Fact]
		public void SettingsDatabasesAnswerLookups()
		{
			SettingsDatabase settings = new SettingsDatabase();
			settings.LoadDatabase();
			Assert.Equal("http://localhost/terms", settings.GetStringSetting("EXTERNAL_TERMS_AND_CONDITIONS"));
			Assert.True(settings.IsItemATool("Axe"));
			Assert.NotEmpty(settings.GetStartingBundle().m_Resources);

			BoatHouseDatabase boatHouse = Fresh<BoatHouseDatabase>();
			boatHouse.LoadDatabase();
			Assert.Equal(10, boatHouse.GetExpeditionData(1).m_Costs.m_Resources["Wood"]);
			CampFireDatabase campFire = Fresh<CampFireDatabase>();
			campFire.LoadDatabase();
			// A value of 60 selects the level row whose ID is "2".
			Assert.Equal("2", campFire.GetLevelData(60f).m_ID);
			CropAssetsDatabase crops = Fresh<CropAssetsDatabase>();
			crops.LoadDatabase();
			// The Field, 1 and Grass lookup must name the grass crop's stage-2 asset.
			Assert.Equal("Crop_Grass_2", crops.GetData("Field", 1, "Grass").m_CropAssetStage2);
			DecalDatabase decals = Fresh<DecalDatabase>();
			decals.LoadDatabase();
			Assert.Contains(decals.GetDecalData(), decal => decal.m_Image == "Decal_Snow");
			WeatherDatabase weather = Fresh<WeatherDatabase>();
			weather.LoadDatabase();
			Assert.Equal("Snow1", weather.GetWeather("Snow1").m_ID);
		}
	}
}
