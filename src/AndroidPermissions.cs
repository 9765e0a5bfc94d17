/*
 * Wraps a Java permissions helper, reached through Unity's Android bridge, as a lazily created
 * singleton. The constructor fetches the helper's static instance and gives it the current Unity
 * activity as its context. The request and query methods then forward calls to that Java object by
 * method name and return its results, so those names must match the Java side.
 */
using UnityEngine;

public class AndroidPermissions 
{
    static AndroidPermissions s_Instance;

    AndroidJavaObject m_AndroidPermissions;
    AndroidJavaObject m_ActivityContext;

    AndroidPermissions()
    {
        GetClass();
    }

    public static AndroidPermissions Instance()
    {
        if (s_Instance == null)
        {
            s_Instance = new AndroidPermissions();
        }

        return s_Instance;
    }

    AndroidJavaObject GetClass()
    {
        if (m_AndroidPermissions == null)
        {
            // The helper is looked up only while no object is cached; later calls return the
            // stored object.
            using (AndroidJavaClass jc = new AndroidJavaClass("com.sds.androidpermissions.AndroidPermissions"))
            {
                if (jc != null)
                {
                    m_AndroidPermissions = jc.CallStatic<AndroidJavaObject>("instance");
                    m_AndroidPermissions.Call("setContext", GetContext());
                }
            }
        }

        return m_AndroidPermissions;
    }

    AndroidJavaObject GetContext()
    {
        if (m_ActivityContext == null)
        {
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                // currentActivity is the UnityPlayer static field that holds the running Activity.
                m_ActivityContext = jc.GetStatic<AndroidJavaObject>("currentActivity");
            }    
        }

        return m_ActivityContext;
    }

    public void RequestPermissions(string[] permissions, string[] explanations)
    {
        // Each permission is paired with the explanation at the same index.
        Jet.Debug.Assert(permissions.Length == explanations.Length, "RequestPermissions: arrays must be of equal length");
        m_AndroidPermissions.Call("requestAndroidPermissions", permissions, explanations);
    }

    public void RequestPermissionsWithSettings(string[] permissions, string[] explanations)
    {
        Jet.Debug.Assert(permissions.Length == explanations.Length, "RequestPermissionsWithSettings: arrays must be of equal length");
        m_AndroidPermissions.Call("requestAndroidPermissionsWithSettings", permissions, explanations);
    }

    public void RequestPermissionDirectlyFromUser(string permission)
    {
        m_AndroidPermissions.Call("requestUserPermission", 50, permission);        
    }

    public bool CheckPermissions(string[] permissions)
    {
        // Stops at the first permission that is not granted, logging it and returning false; an
        // empty array returns true.
        for (int i=0;i<permissions.Length;++i)
        {
            bool hasPermission = m_AndroidPermissions.Call<bool>("applicationHasPermission", permissions[i]);
            if (hasPermission == false)
            {
                Jet.Debug.LogError("Permission not granted: " + permissions[i]);

                return false;
            }
        }

        return true;
    }

    void RunOnUIThread(AndroidJavaRunnable runnable)
    {
        GetContext().Call("runOnUiThread", runnable);                
    }

    public bool HasProcessedAllRequests()
    {
        return m_AndroidPermissions.Call<bool>("haveAllRequestsHaveBeenProcessed");
    }

    public bool HasShownExplanation()
    {
        return m_AndroidPermissions.Call<bool>("hasShownAnExplanation");
    }
}
