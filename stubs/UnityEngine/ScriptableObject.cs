// Stand-in for the Unity engine's ScriptableObject (the base of the game's data objects).
namespace UnityEngine
{
    public class ScriptableObject : Object { }
}
