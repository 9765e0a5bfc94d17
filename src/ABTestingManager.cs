using Jet;

using DeltaDNA;

using System.Collections.Generic;

/// <summary>
/// Fetches A/B settings from DeltaDNA and keeps every returned parameter as an override.
/// </summary>
class ABTestingManager : Jet.Singleton<ABTestingManager>
{
    public enum FetchSate
    {
        eIdle,
        eInProgress,
    }

    private int m_EngagementsPending = 0; 
    private FetchSate m_FetchState = FetchSate.eIdle;
    private Dictionary<string, object> m_SettingOverrides = new Dictionary<string, object>(System.StringComparer.OrdinalIgnoreCase);

    ABTestingManager() { }

    public void FetchABTest()
    {
        RequestEngagement(new Engagement("testEngagement"));
    }

    void RequestEngagement(Engagement engagement)
    {
        m_FetchState = FetchSate.eInProgress;
        // Counter lets overlapping requests run. State returns to idle only after all have come
        // back.
        m_EngagementsPending++;
        DDNA.Instance.RequestEngagement(engagement, OnCompleted, OnError);
    }

    void EngagementReturned()
    {
        m_EngagementsPending--;
        if (m_EngagementsPending <= 0)
        {
            m_FetchState = FetchSate.eIdle;
        }
    }

    void OnCompleted(Engagement response)
    {
        // Counted before parsing, so a null or malformed response still releases the in-progress
        // state.
        EngagementReturned();

        if (response != null)
        {
            //look through parameters, save any required test settings
            if (response.JSON != null && response.JSON.ContainsKey("parameters"))
            {
                Dictionary<string, object> parameters = response.JSON["parameters"] as Dictionary<string, object>;

                if (parameters != null)
                {
                    foreach (var param in parameters)
                    {
                        // Keys are stored as sent. Later responses overwrite earlier values with
                        // the same key.
                        m_SettingOverrides[param.Key] = param.Value;
                    }
                }
            }


            //DeltaDNA reports above as actual errors --every time, with an empty error string, so lets call it
            //a log if the message is empty
            if (string.IsNullOrEmpty( response.Error)== true)
            {
                Debug.Log("ABTestingManager: Engage returned with no errors: " + response.Raw);
            }
            else
            {
                Debug.LogError("ABTestingManager: Engage returned with error: " + response.Error);
            }
        }
    }

    void OnError(System.Exception exception)
    {
        // Exceptions count as a returned engagement too, or the state would stay in progress.
        EngagementReturned();
        Debug.LogError("ABTestingManager: Engage reported an exception: " + exception.Message);
    }

    public FetchSate GetCurrentState()
    {
        return m_FetchState;
    }

    public string GetSettingOverride(string id)
    {
        // The lookup lowercases the id and stored keys compare without regard to case, so server
        // keys of any case match. A null id throws.
        id = id.ToLower();
        if (m_SettingOverrides.ContainsKey(id))
        {
            return m_SettingOverrides[id].ToString();
        }
        return null;
    }
}
