/*
 * Sends game analytics events to the DDNA SDK. InitDeltaDNA starts the SDK and marks it ready.
 * RecordEvent forwards an event only when the player profile allows analytics and that start has
 * already happened.
 */
using UnityEngine;
using DeltaDNA;

public class Analytics : Jet.Singleton<Analytics>
{
	// DeltaDNA instrumentation
	public string DELTADNA_ENVIRONMENT_KEY = "YOUR_DELTADNA_ENVIRONMENT_KEY";
	public string DELTADNA_COLLECT_URL = "http://collect.deltadna.example/collect/api";
	public string DELTADNA_ENGAGE_URL = "http://engage.deltadna.example";
	/// <summary>
	/// Set only by InitDeltaDNA. Until then every recorded event is dropped, not queued for later.
	/// </summary>
	private bool m_DeltaDNAInit = false;

	private Analytics()
	{
	}

	public void InitDeltaDNA()
	{
		Jet.Debug.Log("InitDeltaDNA");
		// Initialise the environment - do this as early as possible
		DDNA.Instance.ClientVersion = BuildVersionMarker.BUILD_VERSION;
		DDNA.Instance.StartSDK (DELTADNA_ENVIRONMENT_KEY,
                        DELTADNA_COLLECT_URL,
                        DELTADNA_ENGAGE_URL);

		m_DeltaDNAInit = true;
	}

	public void RegisterForPushNotifications()
	{
		Debug.LogWarning("Analytics:RegisterForPushNotifications");
		DDNA.Instance.AndroidNotifications.RegisterForPushNotifications();
	}

	public void RecordEvent(AnalyticsEvent ev)
	{
		if(PlayerProfile.Instance().GetAnalyticsEnabled())
		{
			RecordDeltaDNAEvent(ev);
		}
	}

	private void RecordDeltaDNAEvent(AnalyticsEvent ev)
	{
		if (m_DeltaDNAInit)
		{
			ev.TransmitDDNA();
		}
	}
}
