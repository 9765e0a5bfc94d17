// Stand-in for the Google Play Games plugin's social platform. Activate makes it Social.Active; there is no
// Play Games service here, so the user is never signed in.
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : UnityEngine.SocialPlatforms.Local
	{
		static PlayGamesPlatform s_Instance;

		public static bool DebugLogEnabled = false;

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (s_Instance == null)
					s_Instance = new PlayGamesPlatform();
				return s_Instance;
			}
		}

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}
	}
}
