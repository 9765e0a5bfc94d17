using System.Linq;
using Xunit;

namespace GameTests
{
	/// <summary>
	/// Each database loads its shipped file through its own loader and answers a lookup.
	/// </summary>
	public class DatabaseTests
	{
		[Fact]
		public void ObjectDatabaseHoldsTheBuildingsAndTheBuildMenu()
		{
			ObjectDatabase.Instance().LoadDatabase();
			Assert.Equal("Prefabs/Buildings/Store", (string)ObjectDatabase.Instance().GetBuildingData("Store")["BuildingType"]);
			Assert.NotEmpty(ObjectDatabase.Instance().BuildMenuData()["Categories"]);
		}

		[Fact]
		public void CharacterDatabaseHandsOutCharactersInTurn()
		{
			CharacterDatabase.Instance().LoadDatabase();
			int count = CharacterDatabase.Instance().GetNumCharacterIDS();
			string first = CharacterDatabase.Instance().GetNextCharacterID();
			for (int i = 1; i < count; i++)
			{
				CharacterDatabase.Instance().GetNextCharacterID();
			}
			Assert.Equal(first, CharacterDatabase.Instance().GetNextCharacterID());
			Assert.NotNull(CharacterDatabase.Instance().GetCharacterObject(first));
		}

		[Fact]
		public void CsvDatabasesAnswerLookups()
		{
			CampFireDatabase.Instance().LoadDatabase();
			Assert.Equal("2", CampFireDatabase.Instance().GetLevelData(60f).m_ID);
			CoinPackDatabase.Instance().LoadDatabase();
			Assert.Contains(CoinPackDatabase.Instance().GetProductData(), pack => pack.m_NumCoins == 550);
			CropAssetsDatabase.Instance().LoadDatabase();
			Assert.Equal("Crop_Grass_2", CropAssetsDatabase.Instance().GetData("Field", 1, "Grass").m_CropAssetStage2);
			DecalDatabase.Instance().LoadDatabase();
			Assert.Contains(DecalDatabase.Instance().GetDecalData(), decal => decal.m_Image == "Decal_Snow");
			OffersDatabase.Instance().LoadDatabase();
			Assert.Equal(2, OffersDatabase.Instance().GetOfferData().Count);
			ResourceIconsDatabase.Instance().LoadDatabase();
			Assert.Equal("ResourceIcon_Fish", ResourceIconsDatabase.Instance().GetMapping("Fish"));
			ResourceXPDatabase.Instance().LoadDatabase();
			Assert.Equal(5f, ResourceXPDatabase.Instance().GetMapping("Water"));
			Assert.Equal(10f, ResourceXPDatabase.Instance().GetMapping("Unlisted"));
		}
	}
}
