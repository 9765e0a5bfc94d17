/*
 * Starts the game in fresh data folders to check the first start, an auto-save with its backup, a
 * reload from the save, and recovery from a save whose payload was edited.
 */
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

		[Fact]
		public void TheCampIsSavedWithABackupAndLoadedAgainOrFromTheBackup()
		{
			string folder = GameRunner.NewDataFolder();
			GameRunner.Start();
			// Adding 123 makes the saved coin count differ from the starting one.
			int coins = Economy.Instance().Coins + 123;
			Economy.Instance().Coins = coins;
			GameWorld.GetInstance().RequestAutoSave();
			string save = Path.Combine(folder, "GameWorldSave9.dat");
			// The auto-save is written while frames step, so the test waits up to 400 of them for
			// the file.
			Assert.True(GameRunner.StepUntil(() => File.Exists(save), 400), "no auto-save");

			MD5TextFile file = new MD5TextFile();
			file.LoadData(save);
			Assert.True(file.IsCheckSumValid());
			Assert.Equal(coins, (int)SaveGameFormat.GetProperty(SaveGameFormat.GetProperty(JObject.Parse(file.GetData()), "Economy"), "Coins"));
			Assert.Single(Directory.GetFiles(Path.Combine(folder, "Backups")));

			Economy.Instance().Coins = 0;
			// Starting again in the same folder loads the save, undoing the coins set to 0.
			GameRunner.Start();
			Assert.Equal(coins, Economy.Instance().Coins);

			// A save whose payload no longer matches its checksum gives way to the newest backup.
			JObject wrapper = JObject.Parse(File.ReadAllText(save));
			// Swapping the coin value in the payload breaks its checksum; the backup holds the
			// same coins, so the value still matches.
			wrapper["payload"] = wrapper["payload"].ToString().Replace(coins.ToString(), "999999");
			File.WriteAllText(save, wrapper.ToString());
			GameRunner.Start();
			Assert.Equal(coins, Economy.Instance().Coins);
			Assert.Empty(GameRunner.Errors);
		}
	}
}
