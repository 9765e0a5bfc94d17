// Stand-in for the Unity engine's ScriptableObject (a data object: CreateInstance runs Awake and OnEnable).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public ScriptableObject() { }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            var mg = Magic.Of(type);
            Frame.Call(so, mg.Awake);
            Frame.Call(so, mg.OnEnable);
            return so;
        }
        public static ScriptableObject CreateInstance(string className)
        {
            var t = Resources.FindType(className);
            if (t == null || !typeof(ScriptableObject).IsAssignableFrom(t)) { Debug.LogError("Instance of " + className + " couldn't be created because there is no script with that name."); return null; }
            return CreateInstance(t);
        }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public void SetDirty() { }
    }
}
