// Stand-in for Amazon GameCircle's social platform (set as Social.Active by the game). There is no GameCircle
// service here, so the user is never signed in.
public class GameCircleSocial : UnityEngine.SocialPlatforms.Local
{
	static GameCircleSocial s_Instance;

	public static GameCircleSocial Instance
	{
		get
		{
			if (s_Instance == null)
				s_Instance = new GameCircleSocial();
			return s_Instance;
		}
	}
}
