using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jet.Menus;
using Jet.SVG;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Velnotia.Notifications;
using Xunit;
using static GameTests.BuildingJobsTests;
using static GameTests.SettingsJobsTests;

namespace GameTests
{
	/// <summary>
	/// J3 J31 J32 J33 J35: the cloud database and config, analytics, A/B tests, notifications and
	/// the update prompt with the cross-promotion and the offer wall.
	/// </summary>
	public class OnlineJobsTests
	{
		/// <summary>
		/// A small HTTPS server on this machine that the game's http_proxy points at while it is up:
		/// each request's tunnel ends here under a certificate for the content hosts, which this user
		/// trusts while the server is up; a GET is answered with the file named by its path's last
		/// part, and each path is recorded.
		/// </summary>
		sealed class CloudServer : IDisposable
		{
			public readonly Dictionary<string, string> Files = new Dictionary<string, string>();
			public readonly List<string> Requested = new List<string>();
			readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);
			readonly string m_Proxy;
			readonly X509Certificate2 m_Certificate;

			public CloudServer()
			{
				CertificateRequest request = new CertificateRequest("CN=cdn.eden-data.example", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
				names.AddDnsName("cdn.eden-data.example");
				request.CertificateExtensions.Add(names.Build());
				m_Certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
				using (X509Store trusted = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
				{
					trusted.Open(OpenFlags.ReadWrite);
					trusted.Add(X509CertificateLoader.LoadCertificate(m_Certificate.RawData));
				}
				// GameRunner's first use points http_proxy at a closed port: that comes first, so the
				// server's own setting is not overwritten and the closed port is handed back.
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(GameRunner).TypeHandle);
				m_Proxy = Environment.GetEnvironmentVariable("http_proxy");
				m_Listener.Start();
				Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + ((IPEndPoint)m_Listener.LocalEndpoint).Port);
				Task.Run(Serve);
			}

			void Serve()
			{
				try
				{
					while (true)
					{
						using (TcpClient client = m_Listener.AcceptTcpClient())
						using (NetworkStream tunnel = client.GetStream())
						using (SslStream stream = new SslStream(tunnel))
						{
							StreamReader reader = new StreamReader(tunnel);
							while (!string.IsNullOrEmpty(reader.ReadLine()))
							{
							}
							tunnel.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
							stream.AuthenticateAsServer(m_Certificate);
							reader = new StreamReader(stream);
							string path = reader.ReadLine().Split(' ', '?')[1];
							while (!string.IsNullOrEmpty(reader.ReadLine()))
							{
							}
							lock (Requested)
							{
								Requested.Add(path);
							}
							bool found = Files.TryGetValue(path.Substring(path.LastIndexOf('/') + 1), out string text);
							byte[] body = Encoding.UTF8.GetBytes(found ? text : "");
							stream.Write(Encoding.ASCII.GetBytes((found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
							stream.Write(body);
						}
					}
				}
				catch (Exception)
				{
					// Stopped.
				}
			}

			/// <summary>
			/// The config fetched again as a start fetches it, without a start.
			/// </summary>
			public void FetchConfig(string config)
			{
				Files["config.txt"] = config;
				CloudDatabaseManager.Instance().Init();
				while (CloudDatabaseManager.Instance().GetCurrentState() != CloudDatabaseManager.State.eIdle)
				{
					CloudDatabaseManager.Instance().Update();
					Thread.Sleep(5);
				}
			}

			public void Dispose()
			{
				m_Listener.Stop();
				Environment.SetEnvironmentVariable("http_proxy", m_Proxy);
				using (X509Store trusted = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
				{
					trusted.Open(OpenFlags.ReadWrite);
					trusted.Remove(m_Certificate);
				}
			}
		}

		/// <summary>
		/// Keeps what the game logs while it is alive.
		/// </summary>
		sealed class LogRecorder : IDisposable
		{
			public readonly List<string> Lines = new List<string>();

			public LogRecorder()
			{
				Application.logMessageReceived += Keep;
			}

			void Keep(string message, string stack, LogType type)
			{
				Lines.Add(message);
			}

			public void Dispose()
			{
				Application.logMessageReceived -= Keep;
			}
		}

		/// <summary>
		/// The events analytics has recorded in this data folder, oldest first.
		/// </summary>
		internal static JObject[] Events()
		{
			return File.ReadAllLines(Path.Combine(Application.persistentDataPath, "ddna-events.jsonl")).Select(JObject.Parse).ToArray();
		}

		[Fact]
		public void J3_TheConfigsChangedDatabasesAreDownloadedAndLoadedWithItsSettingOverride()
		{
			using (CloudServer server = new CloudServer())
			{
				server.Files["config.txt"] = "{\"appVersion\":\"1.4.0\",\"SettingOverride\":[\"STARTING_PREMIUM\",\"77\"],\"databases\":[{\"fileName\":\"Settings.StartingItems\",\"version\":\"2\",\"url\":\"StartingItems.csv\"}]}";
				server.Files["StartingItems.csv"] = "ResourceID,Qty\nWood,42\n";
				GameRunner.NewDataFolder();
				GameRunner.Start();
				Assert.Equal(server.Files["StartingItems.csv"], File.ReadAllText(Path.Combine(Application.persistentDataPath, "EdenDBv1_4_0", "Live", "Settings.StartingItems.txt")));
				// The new camp starts from the downloaded copy and the overridden setting.
				Assert.Equal(42, Economy.Instance().GetResourceAmount("Wood"));
				Assert.Equal(0, Economy.Instance().GetResourceAmount("Stone"));
				Assert.Equal(77, Economy.Instance().Premium);

				// The next start finds the version unchanged and fetches the config alone.
				server.Requested.Clear();
				GameRunner.Start();
				Assert.Equal(new[] { "/EdenDBv1_4_0/config.txt" }, server.Requested);
			}

			// With no server a new camp starts from the shipped databases.
			GameRunner.NewDataFolder();
			GameRunner.Start();
			Assert.Equal(30, Economy.Instance().GetResourceAmount("Wood"));
			Assert.Equal(20, Economy.Instance().Premium);
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void J31_EventsReachAnalyticsWithTheirParametersUntilAnalyticsIsTurnedOff()
		{
			GameRunner.StartPastTutorial();
			try
			{
				Assert.Contains(Events(), e => (string)e["eventName"] == "gameWorldLoaded");
				Building fire = Place("CampFire", new Vector3(3f, 1f, -3f));
				JObject built = Events().Last(e => (string)e["eventName"] == "buildStarted");
				Assert.Equal("CampFire", (string)built["eventParams"]["buildingName"]);
				Assert.Equal("Wood", (string)built["eventParams"]["resource1Name"]);
				Assert.Equal(5, (int)built["eventParams"]["resource1Amount"]);
				Assert.Equal(Economy.Instance().Coins, (int)built["eventParams"]["grindCurrency"]);

				// A build sped up and an upgrade report the time that they had left.
				TapBuilding(fire);
				TapContext(fire, "SpeedUp");
				GameRunner.Step(20);
				int left = fire.GetBuildTimeLeft();
				GameRunner.TapOn("MenuLayerSpeedUpPopup", "SpeedUpButton");
				GameRunner.Step(20);
				Assert.InRange((int)Events().Last(e => (string)e["eventName"] == "actionSkipped")["eventParams"]["timeToComplete"], 1, left);
				StartUpgrading("Store");
				JObject upgrade = Events().Last(e => (string)e["eventName"] == "buildStarted");
				Assert.Equal(2, (int)upgrade["eventParams"]["buildingLevel"]);
				Assert.InRange((int)upgrade["eventParams"]["timeToComplete"], 1, Find("Store").GetUpgradeTimeLeft() + 1);
				// A drop where the building can't go is reported once.
				Place("FenceWall", Find("Store").transform.position);
				GameRunner.Step(30);
				Assert.Single(Events(), e => (string)e["eventName"] == "purchaseBuildingFailToPlace");
				// A touch elsewhere cancels it.
				GameRunner.Tap(100f, 300f);
				GameRunner.Step(10);
				Assert.Null(Find("FenceWall"));

				OpenFromHUD("Settings_Button", "Settings");
				GameRunner.TapOn("MenuLayerHUDSettings", "AnalyticsButton");
				GameRunner.Step(5);
				Assert.False(PlayerProfile.Instance().GetAnalyticsEnabled());
				int count = Events().Length;
				// A sound option and a build, each an event, now send nothing.
				for (int i = 0; i < 2; i++)
				{
					GameRunner.TapOn("MenuLayerHUDSettings", "SFXButton");
					GameRunner.Step(5);
				}
				GameRunner.TapOn("MenuLayerHUDSettings", "Exit_Null");
				Assert.True(GameRunner.StepUntilPage("HUD", 120));
				int coins = Economy.Instance().Coins;
				Place("FenceWall", fire.transform.position + new Vector3(-4f, 0f, -2f));
				Assert.Equal(coins - 5, Economy.Instance().Coins);
				Assert.Equal(count, Events().Length);
				Assert.Empty(GameRunner.Errors);
			}
			finally
			{
				PlayerProfile.Instance().SetAnalyticsEnabled(true);
			}
		}

		[Fact]
		public void J32_AnABEngagementOverridesTheSettingItNames()
		{
			string folder = GameRunner.NewDataFolder();
			File.WriteAllText(Path.Combine(folder, "ddna-engage.json"), "{\"testEngagement\":{\"parameters\":{\"starting_coins\":900}}}");
			try
			{
				GameRunner.Start();
				Assert.Equal(900, Economy.Instance().Coins);
				Assert.Equal(20, Economy.Instance().Premium);
				Assert.Empty(GameRunner.Errors);
			}
			finally
			{
				// The answer is the process's: it is dropped for the tests that follow.
				Type manager = typeof(Jet.Singleton<>).MakeGenericType(typeof(Game).Assembly.GetType("ABTestingManager"));
				object instance = manager.GetMethod("Instance").Invoke(null, null);
				((IDictionary)instance.GetType().GetField("m_SettingOverrides", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(instance)).Clear();
			}
		}

		[Fact]
		public void J33_LeavingQueuesTheRunningTasksNotificationsAndReturningCancelsThem()
		{
			using (LogRecorder log = new LogRecorder())
			{
				GameRunner.StartPastTutorial();
				Assert.Contains("OneSignal.Init: app YOUR_ONESIGNAL_APP_ID, sender YOUR_GCM_SENDER_ID", log.Lines);
			}
			Building fire = Place("CampFire", new Vector3(3f, 1f, -3f));
			StartUpgrading("Store");
			TapBuilding(Find("Stream"));
			ResourceJobsTests.SendPeople(2);
			HarvestableBuilding stream = (HarvestableBuilding)Find("Stream");

			// As the host does at the end of its input.
			Application.Quit();
			List<NotificationInstance> queued = AndroidNotifications.scheduledNotifications;
			Assert.Equal(3, queued.Count);
			void AssertQueued(string phrase, string item, int seconds)
			{
				string body = string.Format(DictionaryManager.GetPhraseFromDefultDictionary(phrase), DictionaryManager.GetPhraseFromDefultDictionary(item));
				Assert.InRange(queued.Single(n => n.body == body).delayMilliseconds, (seconds - 1) * 1000L, seconds * 1000L);
			}
			AssertQueued("LNBuild", "CampFire", fire.GetBuildTimeLeft());
			AssertQueued("LNUpgrade", "Store", Find("Store").GetUpgradeTimeLeft());
			// The harvest's clock waits for its first worker, who has not arrived yet.
			AssertQueued("LNHarvest", "Water", stream.GetHarvestTimeLeft() + 30);

			GameRunner.Start();
			Assert.Empty(queued);
			Assert.Empty(GameRunner.Errors);
		}

		[Fact]
		public void J35_ANewerAppVersionOffersTheUpdateAndTheCrossPromotionOpensItsPageOnce()
		{
			using (CloudServer server = new CloudServer())
			using (LogRecorder log = new LogRecorder())
			{
				try
				{
					server.Files["config.txt"] = "{\"appVersion\":\"1.5.0\",\"SettingOverride\":[\"CrossPromotionMinXPLevel\",\"1\"],\"databases\":[]}";
					GameRunner.StartPastTutorial();
					MenuRoot root = MenuRoot.Instance();
					Assert.True(GameRunner.StepUntil(() => root.IsPopupShown("MenuLayerGenericPopup"), 300));
					Assert.Equal(DictionaryManager.GetPhraseFromDefultDictionary("NewUpdateTitle"), root.GetMenuLayer("MenuLayerGenericPopup").GetSVGResource().FindText("Var:Title").GetText());
					GameRunner.Step(20);
					GameRunner.TapOn("MenuLayerGenericPopup", "Button01_002");
					Assert.Contains("Application.OpenURL: http://localhost/app/google", log.Lines);

					SVGResource hud = root.GetMenuLayer("MenuLayerHUD").GetSVGResource();
					Assert.True(GameRunner.StepUntil(() => hud.Find("CrossPromotionButton").IsVisible(), 120));
					// The offer wall has nothing to show, so its button stays hidden.
					Assert.False(hud.Find("OfferWallButton").IsVisible());
					GameRunner.TapOn("MenuLayerHUD", "CrossPromotionButton");
					Assert.Contains("Application.OpenURL: http://localhost/crosspromotion/google", log.Lines);
					Assert.True(PlayerProfile.Instance().CrossPromotionUsed);
					Assert.True(GameRunner.StepUntil(() => !hud.Find("CrossPromotionButton").IsVisible(), 120));
					Assert.Empty(GameRunner.Errors);
				}
				finally
				{
					PlayerProfile.Instance().CrossPromotionUsed = false;
					// The config's version is the process's: the next starts fail to fetch one.
					server.FetchConfig("{}");
				}
			}
		}

		[Fact]
		public void TheConfigsAppVersionIsNewerWhenItsFirstDifferingPartIsGreater()
		{
			GameRunner.EnsureStarted();
			using (CloudServer server = new CloudServer())
			{
				foreach ((string version, bool newer) in new[] { ("1.4.1", true), ("1.10.0", true), ("2", true), ("1.4.0", false), ("1.3.9", false), ("0.9", false), ("", false) })
				{
					server.FetchConfig("{\"appVersion\":\"" + version + "\"}");
					Assert.True(newer == CloudDatabaseManager.Instance().IsNewVersionAvailable(), version);
				}
			}
		}

		[Fact]
		public void ANotificationIsDelayedUntilItsTimeAndNoneIsQueuedForThePastOrATurnedOffCategory()
		{
			GameRunner.EnsureStarted();
			GameNotifications notifications = new GameNotifications();
			AndroidNotifications.cancelAll();
			notifications.QueueLocalNotification(GameNotifications.Category.eBuild, DateTime.Now.AddHours(2), "later", "a");
			notifications.QueueLocalNotification(GameNotifications.Category.eBuild, DateTime.Now.AddSeconds(-1), "past", "b");
			notifications.SetCategoryEnabled(GameNotifications.Category.eHarvest, false);
			notifications.QueueLocalNotification(GameNotifications.Category.eHarvest, DateTime.Now.AddHours(1), "off", "c");
			NotificationInstance queued = Assert.Single(AndroidNotifications.scheduledNotifications);
			Assert.Equal("later", queued.body);
			Assert.InRange(queued.delayMilliseconds, 2 * 3600 * 1000L - 1000, 2 * 3600 * 1000L);
			AndroidNotifications.cancelAll();
		}
	}
}
