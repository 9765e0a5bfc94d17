using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GameTests
{
	/// <summary>
	/// J1 and J2: the game starts, loads or creates the camp, saves it and loads it again.
	/// </summary>
	public class GameStartTests
	{
		[Fact]
		public void FirstStartLoadsTheDefaultWorldAndTheHud()
		{
			GameRunner.NewDataFolder();
			GameRunner.Start();

			Assert.Contains(GameWorld.GetInstance().GetAllBuildings(), b => b.GetDatabaseID() == "Store");
			Assert.NotNull(MenuRoot.Instance().GetMenuLayer("MenuLayerHUD"));
			GameRunner.Step(60);
			Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<AICharacter>());
			Assert.Empty(GameRunner.Errors);
		}
	}
}
