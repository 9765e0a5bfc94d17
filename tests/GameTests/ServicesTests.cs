using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
	/// <summary>
	/// The player profile's file, the analytics events and the app store, in the running game.
	/// </summary>
	public class ServicesTests
	{
		static string ProfilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerProfile.dat"); }
		}

		/// <summary>
		/// The profile as the game reads it at start; the shared one stays as it is.
		/// </summary>
		static PlayerProfile LoadProfile()
		{
			PlayerProfile profile = (PlayerProfile)Activator.CreateInstance(typeof(PlayerProfile), true);
			typeof(PlayerProfile).GetMethod("Load", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(profile, null);
			return profile;
		}

		[Fact]
		public void ProfileSavesAndLoadsAndItsClockNeverRunsBack()
		{
			GameRunner.EnsureStarted();
			PlayerProfile profile = PlayerProfile.Instance();
			PlayerProfile.Language language = profile.GetLanguage();
			bool minimalUI = profile.MinimalUI;
			try
			{
				profile.SetLangauge(PlayerProfile.Language.eGerman);
				profile.MinimalUI = !minimalUI;
				PlayerProfile loaded = LoadProfile();
				Assert.Equal(PlayerProfile.Language.eGerman, loaded.GetLanguage());
				Assert.Equal(!minimalUI, loaded.MinimalUI);

				// A clock saved ahead of the wall clock is where the loaded clock starts.
				JObject data = JObject.Parse(File.ReadAllText(ProfilePath));
				int ahead = profile.GetGameTime() + 5 * PlayerProfile.SECONDS_PER_GAME_DAY;
				data["GameTime"] = ahead;
				File.WriteAllText(ProfilePath, data.ToString());
				Assert.True(LoadProfile().GetGameTime() >= ahead);

				// An unreadable file leaves a new player's settings.
				File.WriteAllText(ProfilePath, "{ not json");
				loaded = LoadProfile();
				Assert.Equal(PlayerProfile.Language.eNotSet, loaded.GetLanguage());
				Assert.False(loaded.MinimalUI);
			}
			finally
			{
				profile.MinimalUI = minimalUI;
				profile.SetLangauge(language);
			}
		}

		[Fact]
		public void EventIsRecordedWithItsParametersUnlessAnalyticsIsOff()
		{
			GameRunner.EnsureStarted();
			string events = Path.Combine(Application.persistentDataPath, "ddna-events.jsonl");
			bool enabled = PlayerProfile.Instance().GetAnalyticsEnabled();
			try
			{
				PlayerProfile.Instance().SetAnalyticsEnabled(true);
				AnalyticsEvent ev = new AnalyticsEvent("testEvent");
				ev.AddResources(new ResourceBundle("Wood", 4));
				Analytics.Instance().RecordEvent(ev);
				string[] lines = File.ReadAllLines(events);
				JObject line = JObject.Parse(lines.Last());
				Assert.Equal("testEvent", (string)line["eventName"]);
				Assert.Equal("Wood", (string)line["eventParams"]["resource1Name"]);
				Assert.Equal(4, (int)line["eventParams"]["resource1Amount"]);
				// The economy of the loaded world is attached to every event.
				Assert.Equal(Economy.Instance().Coins, (int)line["eventParams"]["grindCurrency"]);

				PlayerProfile.Instance().SetAnalyticsEnabled(false);
				Analytics.Instance().RecordEvent(new AnalyticsEvent("testEvent"));
				Assert.Equal(lines.Length, File.ReadAllLines(events).Length);
			}
			finally
			{
				PlayerProfile.Instance().SetAnalyticsEnabled(enabled);
			}
		}

		[Fact]
		public void StorePurchaseFailsAndTellsThePlayer()
		{
			GameRunner.EnsureStarted();
			int premium = Economy.Instance().Premium;
			bool confirmed = false;
			CallBackManager.CallBackDelegate onConfirmed = data => confirmed = true;
			EventManager.Instance().RegisterForEvent(onConfirmed, "iapy");
			try
			{
				// As the store page's buy button does.
				IAPManager.Instance().PurchaseById("Premium3");
				Assert.True(MenuRoot.Instance().IsPopupShown("MenuLayerGenericPopup"));
				Assert.Equal("Purchase Failed", MenuRoot.Instance().GetMenuLayer("MenuLayerGenericPopup").GetSVGResource().FindText("Var:Title").GetText());

				// The world awards confirmed purchases and sends "iapy" (closing the store page) each frame.
				GameRunner.Step(5);
				Assert.Equal(premium, Economy.Instance().Premium);
				Assert.False(confirmed);
			}
			finally
			{
				EventManager.Instance().DeRegisterForEvent(onConfirmed, "iapy");
				MenuRoot.Instance().RemovePopup("MenuLayerGenericPopup");
			}
		}
	}
}
