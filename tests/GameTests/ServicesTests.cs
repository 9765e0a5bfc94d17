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
	/// The player profile's file and its clock, in the running game.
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
	}
}
