using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Jet.Menus;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static GameTests.BuildingJobsTests;
using static GameTests.ShopJobsTests;

namespace GameTests
{
	/// <summary>
	/// J26 J28 J29 J30 J34 J39: weather and seasons, the inbox, the settings, the C4 web view, the
	/// rate-app popup and the debug menu, driven by taps on a new camp; then the weather's choice by
	/// season and level.
	/// </summary>
	public class SettingsJobsTests
	{
		static JObject Profile()
		{
			return JObject.Parse(File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerProfile.dat")));
		}

		static bool Shown(string layer, string entity)
		{
			return MenuRoot.Instance().GetMenuLayer(layer).GetSVGResource().Find(entity).IsVisible();
		}

		/// <summary>
		/// The HUD's notification widget, then one of its buttons.
		/// </summary>
		internal static void OpenFromHUD(string button, string page)
		{
			GameRunner.TapOn("MenuLayerHUD", "Notifications_Button");
			GameRunner.Step(30);
			GameRunner.TapOn("MenuLayerHUD", button);
			Assert.True(GameRunner.StepUntilPage(page, 120));
			GameRunner.Step(20);
		}

		/// <summary>
		/// Taps the debug menu's row of that title, where the menu's overlay shows it.
		/// </summary>
		static void TapDebugRow(string title)
		{
			object[] args = { null };
			List<string> rows = (List<string>)typeof(Jet.DebugMenu).GetMethod("GetRows", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Jet.DebugMenu.Instance(), args);
			int row = rows.IndexOf(title);
			Assert.True(row >= 0, title + " is not listed");
			float height = Jet.DebugMenu.Instance().GetOverlayFontSize() * 2f;
			GameRunner.Tap(200f, Screen.height - (row + 0.5f) * height);
			GameRunner.Step(5);
		}

		[Fact]
		public void J26_TheSeasonTurnsEveryThreeGameDaysAndTheLevelsWeatherEventsDamageBuildings()
		{
			GameRunner.StartPastTutorial();
			WeatherManager weather = WeatherManager.Instance();
			Assert.Equal(WeatherManager.Season.eSummer, weather.GetCurrentSeason());
			Building tree = Find("ATree_1x1");
			Assert.NotNull(tree.transform.Find("ATree_1x1(Clone)"));

			// Three game days pass in one frame, as when the device has slept.
			Frame.Step(3f * PlayerProfile.SECONDS_PER_GAME_DAY);
			Assert.True(GameRunner.StepUntil(() => MenuRoot.Instance().IsPopupShown("MenuLayerSeasonChangedPopup"), 300));
			Assert.Equal(WeatherManager.Season.eAutumn, weather.GetCurrentSeason());
			Assert.Equal("NewSeasonAutumnIntro", MenuRoot.Instance().GetMenuLayer("MenuLayerSeasonChangedPopup").GetSVGResource().FindText("Var:Message").GetText());
			Assert.NotNull(tree.transform.Find("ATree_1x1_Autumn(Clone)"));
			GameRunner.Step(20);
			GameRunner.TapOn("MenuLayerSeasonChangedPopup", "ConfirmButton");
			Assert.True(GameRunner.StepUntil(() => !MenuRoot.Instance().IsPopupShown("MenuLayerSeasonChangedPopup"), 60));

			// From the level the settings name, the next event is one of the season's and level's.
			AtLevel(3);
			Assert.True(GameRunner.StepUntil(() =>
			{
				Frame.Step(2f);
				return weather.IsWeatherEventActive();
			}, 700));
			WeatherDatabase.WeatherEvent storm = weather.GetCurrentWeather();
			Assert.Contains(storm.m_ID, new[] { "Storm1", "Gale1" });
			Assert.Contains(GameAlertManager.Instance().GetAllSessionAlerts(), alert => alert.m_Message == storm.m_HUDAlert);

			// The storm takes its damage per second from one or two buildings.
			List<Building> buildings = GameWorld.GetInstance().GetDamageableBuildings();
			float hp = buildings.Sum(b => b.GetHP());
			GameRunner.Step(60);
			float lost = (hp - buildings.Sum(b => b.GetHP())) / (storm.m_DamagePerSecond * 2f);
			Assert.True(Math.Abs(lost - 1f) < 0.05f || Math.Abs(lost - 2f) < 0.05f, "lost " + lost + " seconds of damage");

			Assert.True(GameRunner.StepUntil(() =>
			{
				Frame.Step(2f);
				return !weather.IsWeatherEventActive();
			}, 100));
			Assert.True(weather.GetCurrentWeather().m_EnabledInAutumn);
			Assert.Contains("weatherEventOver", File.ReadAllText(Path.Combine(Application.persistentDataPath, "ddna-events.jsonl")));
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void J28_NeverLoggedInTheInboxOffersTheLogInAndShowsNoMessages()
		{
			GameRunner.StartPastTutorial();
			OpenFromHUD("Inbox_Button", "Inbox");
			Assert.True(Shown("MenuLayerHUDInbox", "FB_Login"));
			Assert.True(Shown("MenuLayerHUDInbox", "FBNotLoggedIn"));
			Assert.True(Shown("MenuLayerHUDInbox", "FBNoMessages"));
			Assert.False(Shown("MenuLayerHUDInbox", "InboxCard0"));
			Assert.Empty(MenuLayerHUDInbox.GetMessages());

			GameRunner.TapOn("MenuLayerHUDInbox", "FB_Login");
			GameRunner.Step(10);
			Assert.False(FacebookManager.Instance().IsLoggedIn());
			GameRunner.TapOn("MenuLayerHUDInbox", "Exit_Null");
			Assert.True(GameRunner.StepUntilPage("HUD", 120));
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void J29_SettingsChoicesAreSavedInTheProfile()
		{
			GameRunner.StartPastTutorial();
			PlayerProfile profile = PlayerProfile.Instance();
			PlayerProfile.Language language = profile.GetLanguage();
			try
			{
				OpenFromHUD("Settings_Button", "Settings");
				// Each toggle of the analytics saves the profile at once.
				foreach (string button in new[] { "SFXButton", "MusicButton", "BuildButton", "AnalyticsButton" })
				{
					GameRunner.TapOn("MenuLayerHUDSettings", button);
					GameRunner.Step(5);
				}
				Assert.True(AudioManager.Instance().IsSFXMuted() && AudioManager.Instance().IsMusicMuted());
				Assert.True(Shown("MenuLayerHUDSettings", "AnalyticsOff"));
				JObject saved = Profile();
				Assert.True((bool)saved["MuteSFX"] && (bool)saved["MuteMusic"]);
				Assert.False((bool)saved["Analytics"]);
				Assert.All(saved["LNCat"], category => Assert.False((bool)category));

				GameRunner.TapOn("MenuLayerHUDSettings", "LanguageButton");
				Assert.True(GameRunner.StepUntilPage("LanguageSelect", 120));
				GameRunner.Step(10);
				GameRunner.TapOn("MenuLayerLanguageSelect", "French_Null");
				GameRunner.Step(5);
				GameRunner.TapOn("MenuLayerLanguageSelect", "Confirm_Null");
				Assert.True(GameRunner.StepUntilPage("Settings", 120));
				Assert.Equal("eFrench", (string)Profile()["Language"]);

				GameRunner.TapOn("MenuLayerHUDSettings", "CreditsButton");
				Assert.True(GameRunner.StepUntilPage("Credits", 120));
				GameRunner.Step(10);
				GameRunner.TapOn("MenuLayerCredits", "Exit_Null");
				Assert.True(GameRunner.StepUntilPage("Settings", 120));
				GameRunner.Step(10);

				foreach (string button in new[] { "SFXButton", "MusicButton", "BuildButton", "AnalyticsButton" })
				{
					GameRunner.TapOn("MenuLayerHUDSettings", button);
					GameRunner.Step(5);
				}
				saved = Profile();
				Assert.False((bool)saved["MuteSFX"] || (bool)saved["MuteMusic"]);
				Assert.True((bool)saved["Analytics"]);
				Assert.All(saved["LNCat"], category => Assert.True((bool)category));
				Assert.Empty(GameRunner.Errors);
			}
			finally
			{
				// The profile and the audio are the process's: the next tests start as this one did.
				// The page is not left for the HUD with a language chosen, where the purchase notice
				// of a new player would wait for the next camp.
				AudioManager.Instance().MuteSFX(false);
				AudioManager.Instance().MuteMusic(false);
				profile.SetAnalyticsEnabled(true);
				profile.SetLangauge(language);
				MenuLayerLanguageSelect.SetPreviousMenu("HUD");
			}
		}

		[Fact]
		public void J30_C4LogOnOpensTheWebViewAndALoadReachingTheSuccessUrlLogsTheProfileIn()
		{
			GameRunner.StartPastTutorial();
			OpenFromHUD("Settings_Button", "Settings");
			Assert.True(Shown("MenuLayerHUDSettings", "C4Mail"));
			GameRunner.TapOn("MenuLayerHUDSettings", "Lozenge_Button_Copy_Copy_Copy_002");
			GameRunner.Step(5);
			UniWebView view = UnityEngine.Object.FindObjectsOfType<UniWebView>().Single();
			Assert.Equal(SettingsDatabase.Instance().GetStringSetting("C4LoginURL"), view.currentUrl);
			Assert.False((bool)Profile()["C4LoggedIn"]);

			// The page, once the player has signed in, goes on to the success address.
			view.Load(WebViewManager.C4_SUCCESS_URL + "?session=1");
			GameRunner.Step(5);
			Assert.True((bool)Profile()["C4LoggedIn"]);
			Assert.Empty(UnityEngine.Object.FindObjectsOfType<UniWebView>());
			Assert.False(PlayerProfile.Instance().IsC4LoginAvailable());
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void J34_TheRateAppPopupsStarsAndChoiceAreSavedAsTheProfilesRateAppState()
		{
			GameRunner.StartPastTutorial();
			AtLevel(4);
			Assert.True(GameRunner.StepUntil(() => MenuRoot.Instance().IsPopupShown("MenuLayerRateAppPopup"), 300));
			GameRunner.Step(20);
			GameRunner.TapOn("MenuLayerRateAppPopup", "StarSlot2");
			GameRunner.Step(5);
			// A star past the two chosen, hidden now, is still tapped on its slot.
			GameRunner.TapOn("MenuLayerRateAppPopup", "StarSlot4");
			GameRunner.Step(5);
			GameRunner.TapOn("MenuLayerRateAppPopup", "SubmitButton_NULL");
			GameRunner.Step(20);
			Assert.True(Shown("MenuLayerRateAppPopup", "RateNull"));
			Assert.Contains("\"rateNumStars\":4", File.ReadAllText(Path.Combine(Application.persistentDataPath, "ddna-events.jsonl")));

			GameRunner.TapOn("MenuLayerRateAppPopup", "RateButton");
			GameRunner.Step(10);
			Assert.False(MenuRoot.Instance().IsPopupShown("MenuLayerRateAppPopup"));
			Assert.True((bool)Profile()["RateAppDone"]);
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void J39_TheDebugMenuOpensFromTheSettingsAndItsWeatherAndSeasonItemsAct()
		{
			GameRunner.StartPastTutorial();
			// The HUD takes alerts from ten seconds after the camp has loaded.
			GameRunner.Step(300);
			OpenFromHUD("Settings_Button", "Settings");
			for (int i = 0; i < 3; i++)
			{
				GameRunner.Tap(50f, Screen.height - 50f);
			}
			Assert.True(Jet.DebugMenu.Instance().IsOpen());

			foreach (string row in new[] { "WEATHER", "OVERRIDE", "STORM", "Storm2", "BACK", "BACK", "SEASON", "Winter", "CLOSE" })
			{
				TapDebugRow(row);
			}
			Assert.False(Jet.DebugMenu.Instance().IsOpen());
			Assert.Equal("Storm2", WeatherManager.Instance().GetCurrentWeather().m_ID);
			Assert.Equal(WeatherManager.Season.eWinter, WeatherManager.Instance().GetCurrentSeason());

			// Back on the HUD the storm's alert shows.
			GameRunner.TapOn("MenuLayerHUDSettings", "Exit_Null");
			Assert.True(GameRunner.StepUntil(() => MenuRoot.Instance().GetMenuLayer("MenuLayerHUD").GetSVGResource().FindText("Alert_Message").GetText() == "Alert_Storm", 300));
			// Away from the settings the same taps open nothing.
			for (int i = 0; i < 3; i++)
			{
				GameRunner.Tap(50f, Screen.height - 50f);
			}
			Assert.False(Jet.DebugMenu.Instance().IsOpen());
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void WeatherIsChosenBySeasonAndLevel()
		{
			GameRunner.EnsureStarted();
			Economy economy = Economy.Instance();
			WeatherDatabase database = WeatherDatabase.Instance();
			WeatherManager weather = WeatherManager.Instance();
			int xp = economy.Xp;
			WeatherManager.Season season = weather.GetCurrentSeason();
			Func<IEnumerable<WeatherDatabase.WeatherEvent>, string> ids = list => string.Join(",", list.Select(w => w.m_ID));
			try
			{
				economy.Xp = 0;
				Assert.Equal("Sunny,Calm", ids(database.GetIdleWeather(WeatherManager.Season.eSummer)));
				Assert.Equal("Sunny,Calm,LightRain,Leaves", ids(database.GetIdleWeather(WeatherManager.Season.eAutumn)));
				// The weather to leave out is not chosen again.
				Assert.Equal("Calm,LightSnow", ids(database.GetIdleWeather(WeatherManager.Season.eWinter)));
				Assert.Equal("Sunny,LightRain,Leaves", ids(database.GetIdleWeather(WeatherManager.Season.eAutumn, database.GetWeather("Calm"))));
				Assert.Empty(database.GetSpecialEventWeather(WeatherManager.Season.eWinter));

				economy.Xp = 300;
				Assert.Equal("Sunny,Calm,LightRain,Leaves,HeavySidewaysRain", ids(database.GetIdleWeather(WeatherManager.Season.eAutumn)));
				Assert.Equal("Storm1", ids(database.GetSpecialEventWeather(WeatherManager.Season.eSummer)));
				Assert.Equal("Snow1,Gale1", ids(database.GetSpecialEventWeather(WeatherManager.Season.eWinter)));
				economy.Xp = 1000;
				Assert.Equal("Storm1,Storm2,Storm3", ids(database.GetSpecialEventWeather(WeatherManager.Season.eSummer)));

				// Below the events' level an event's turn brings idle weather; from it, an event of
				// the season.
				weather.SetSeasonWinter();
				weather.StartWeatherEvent();
				Assert.Contains(weather.GetCurrentWeather().m_ID, new[] { "Snow1", "Snow2", "Snow3", "Gale1" });
				economy.Xp = 100;
				weather.StartWeatherEvent();
				Assert.False(weather.IsWeatherEventActive());
				Assert.True(weather.GetCurrentWeather().m_EnabledInWinter);
			}
			finally
			{
				economy.Xp = xp;
				// The events' alerts, raised with no frame to show them, would wait for the next
				// camp's HUD.
				GameAlertManager.Instance().GetHUDAlertQueue().Clear();
				new Action[] { weather.SetSeasonSpring, weather.SetSeasonSummer, weather.SetSeasonAutumn, weather.SetSeasonWinter }[(int)season]();
				weather.SelectRandomIdleWeather();
			}
		}
	}
}
