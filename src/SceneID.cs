/// <summary>
/// The sub-scenes Game can load; eNone means no scene (or no scene change pending).
/// </summary>
public enum SceneID
{
	eNone = 0,
	eInGame,
}
