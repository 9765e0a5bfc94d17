// Stand-in for the DeltaDNA analytics SDK: every recorded event is appended, with its parameters,
// as one JSON line to ddna-events.jsonl under persistentDataPath; an engagement is answered from
// ddna-engage.json there when that file holds the decision point, else with an empty response.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace DeltaDNA
{
	public class GameEvent
	{
		public string Name;
		public Dictionary<string, object> Params = new Dictionary<string, object>();

		public GameEvent(string name)
		{
			Name = name;
		}

		public void AddParam(string key, object value)
		{
			Params[key] = value;
		}
	}

	public class Engagement
	{
		public string DecisionPoint;
		public Dictionary<string, object> JSON;
		public string Raw = string.Empty;
		public string Error = string.Empty;

		public Engagement(string decisionPoint)
		{
			DecisionPoint = decisionPoint;
		}
	}

	public class AndroidNotifications
	{
		/// <summary>
		/// Empty here; the real call registers the device for push notifications.
		/// </summary>
		public void RegisterForPushNotifications()
		{
		}
	}

	public class DDNA
	{
		public static readonly DDNA Instance = new DDNA();

		public string ClientVersion;
		public AndroidNotifications AndroidNotifications = new AndroidNotifications();

		private static string PathOf(string file)
		{
			return Path.Combine(UnityEngine.Application.persistentDataPath, file);
		}

		/// <summary>
		/// Ignores keys and URLs; the real SDK starts a session here and uploads events to the
		/// collect URL.
		/// </summary>
		public void StartSDK(string environmentKey, string collectUrl, string engageUrl)
		{
		}

		public void RecordEvent(GameEvent gameEvent)
		{
			var line = new Dictionary<string, object> { { "eventName", gameEvent.Name }, { "eventParams", gameEvent.Params } };
			File.AppendAllText(PathOf("ddna-events.jsonl"), JsonSerializer.Serialize(line) + "\n");
		}

		public void RequestEngagement(Engagement engagement, Action<Engagement> onCompleted, Action<Exception> onError)
		{
			try
			{
				string file = PathOf("ddna-engage.json");
				if (File.Exists(file))
				{
					using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file)))
					{
						JsonElement decision;
						if (document.RootElement.TryGetProperty(engagement.DecisionPoint, out decision))
						{
							engagement.Raw = decision.GetRawText();
							engagement.JSON = (Dictionary<string, object>)ToObject(decision);
						}
					}
				}
			}
			catch (Exception e)
			{
				onError(e);
				return;
			}
			// Runs at once on the caller's thread; the real SDK answers after a network request.
			onCompleted(engagement);
		}

		private static object ToObject(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					var map = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						map[property.Name] = ToObject(property.Value);
					}
					return map;
				case JsonValueKind.Array:
					var list = new List<object>();
					foreach (JsonElement item in element.EnumerateArray())
					{
						list.Add(ToObject(item));
					}
					return list;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					return element.TryGetInt64(out long whole) ? (object)whole : element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}
