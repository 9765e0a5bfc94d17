/*
 * Drives the running game's shared Economy through spending, XP levels, a full store and a save
 * round trip. Each test snapshots the economy with Save and restores it in finally, so a failed
 * assertion still leaves the state it found.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace GameTests
{
	/// <summary>
	/// The rules of the player's wealth in the running game: spending, levels, the store's room and
	/// the save. Economy is shared by every test, so each restores it from its own save.
	/// </summary>
	public class EconomyTests
	{
		/// <summary>
		/// Serialize fills the object passed by ref; the result serves both as the snapshot to
		/// restore and as the state to compare.
		/// </summary>
		static JObject Save()
		{
			JObject data = new JObject();
			Economy.Instance().Serialize(ref data);
			return data;
		}

		[Fact]
		public void SpendTakesTheCostAndAShortSpendOnlyOffersTheExchange()
		{
			GameRunner.EnsureStarted();
			Economy economy = Economy.Instance();
			JObject saved = Save();
			try
			{
				economy.TopUpResource("Wood", 10);
				int coins = economy.Coins;
				int wood = economy.GetResourceAmount("Wood");
				ResourceBundle cost = new ResourceBundle("Wood", 3);
				cost.m_Coins = 5;
				bool spent = false;
				// The callback runs only on a successful spend, so spent shows whether the cost
				// was taken.
				economy.SpendResources(cost, () => spent = true);
				Assert.True(spent);
				Assert.Equal(coins - 5, economy.Coins);
				Assert.Equal(wood - 3, economy.GetResourceAmount("Wood"));

				// Short of wood: nothing is taken and the exchange popup offers the rest.
				spent = false;
				// The amount held before the first spend is now 3 more than is left: with 10 wood,
				// 7 remain and 10 are asked.
				economy.SpendResources(new ResourceBundle("Wood", wood), () => spent = true);
				Assert.False(spent);
				Assert.Equal(coins - 5, economy.Coins);
				Assert.Equal(wood - 3, economy.GetResourceAmount("Wood"));
				Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerExchangePopup"));
			}
			finally
			{
				MenuRoot.Instance().RemovePopup("MenuLayerExchangePopup");
				economy.DeSerialize(saved);
			}
		}

		[Fact]
		public void XpReachingTheNextThresholdRaisesTheLevel()
		{
			GameRunner.EnsureStarted();
			Economy economy = Economy.Instance();
			JObject saved = Save();
			try
			{
				int level = economy.XpLevelTruncated;
				int next = economy.XpForNextLevel;
				// Brings Xp to one short of the threshold: at Xp 40 and a threshold of 100, 59 is
				// awarded, leaving 99 and a fractional level.
				economy.AwardXP(next - 1 - economy.Xp);
				Assert.Equal(level, economy.XpLevelTruncated);
				Assert.True(economy.XpLevel > level && economy.XpLevel < level + 1);
				// Reaching the threshold exactly raises the level, and the old threshold becomes
				// the previous one.
				economy.AwardXP(1);
				Assert.Equal(level + 1, economy.XpLevelTruncated);
				Assert.Equal(next, economy.XpForPreviousLevel);
			}
			finally
			{
				economy.DeSerialize(saved);
			}
		}

		[Fact]
		public void FullStoreRefusesCarriedGoodsButTakesTools()
		{
			GameRunner.EnsureStarted();
			Economy economy = Economy.Instance();
			JObject saved = Save();
			try
			{
				// Adds exactly the free room as wood: a capacity of 300 with 120 used adds 180.
				economy.ModifyResourceAmount("Wood", economy.GetStoreCapacity() - economy.GetStoreUsed());
				Assert.True(economy.IsStoreFull());
				int wood = economy.GetResourceAmount("Wood");

				PeopleManager.Person person = new PeopleManager.Person(999);
				person.SetCarryingResource("Wood", 5, null);
				economy.CollectResourceFromPerson(person);
				Assert.Equal(wood, economy.GetResourceAmount("Wood"));
				Assert.True(person.IsCarryingResource());
				Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerGenericPopup"));
				Assert.Equal(Jet.SVG.DictionaryManager.GetPhraseFromDefultDictionary("StoreFull"), MenuRoot.Instance().GetMenuLayer("MenuLayerGenericPopup").GetSVGResource().FindText("Var:Message").GetText());
				MenuRoot.Instance().RemovePopup("MenuLayerGenericPopup");

				int axes = economy.GetResourceAmount("Axe");
				// An axe is taken though the store is full, and the person's hands are emptied.
				person.SetCarryingResource("Axe", 1, null);
				economy.CollectResourceFromPerson(person);
				Assert.Equal(axes + 1, economy.GetResourceAmount("Axe"));
				Assert.False(person.IsCarryingResource());
			}
			finally
			{
				MenuRoot.Instance().RemovePopup("MenuLayerGenericPopup");
				economy.DeSerialize(saved);
			}
		}

		[Fact]
		public void SerializeThenDeSerializeGivesTheSameState()
		{
			GameRunner.EnsureStarted();
			Economy economy = Economy.Instance();
			JObject saved = Save();
			try
			{
				economy.Coins += 7;
				economy.Xp += 150;
				economy.ModifyResourceAmount("Stone", 3);
				economy.UnclaimedPeopleRewards = 2;
				economy.CasinoSpins = 4;
				economy.CasinoIsLowValueMode = true;
				JObject changed = Save();

				economy.ResetEconomy();
				// Reparsing the text gives DeSerialize a separate object, as if read from a file,
				// and the reset before it keeps leftover state from making the comparison pass.
				economy.DeSerialize(JObject.Parse(changed.ToString()));
				Assert.True(JToken.DeepEquals(changed, Save()));
			}
			finally
			{
				economy.DeSerialize(saved);
			}
		}
	}
}
