/*
 * On Start, copies the build time and version set in the inspector into static fields, so
 * BUILD_TIME and BUILD_VERSION can be read from anywhere.
 */
using UnityEngine;

public class BuildVersionMarker : MonoBehaviour
{
	private static string s_buildTime 	= string.Empty;
	private static string s_buildVersion  	= string.Empty;
	
	public string m_BuildTime 		= string.Empty;
	public string m_BuildVersion 	= string.Empty;
	
	public static string BUILD_TIME
	{
	 get { return s_buildTime; }
	}
	public static string BUILD_VERSION
	{
	 get { return s_buildVersion; }
	}
	
	private void Start()
	{
		// Only a marker that starts while the static value is empty fills it; later markers leave
		// it unchanged.
		if (s_buildTime == null || s_buildTime == string.Empty)
		{
			s_buildTime = m_BuildTime;
		}
		if (s_buildVersion == null || s_buildVersion == string.Empty)
		{
			s_buildVersion = m_BuildVersion;
		}
	}
	
}
