// Stand-in for the Unity engine's Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaRunnable).
// There is no Android here: every call, Call, CallStatic and GetStatic, gives the default value.
using System;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject : IDisposable
    {
        readonly string m_ClassName;
        public AndroidJavaObject(string className, params object[] args) { m_ClassName = className; }

        public void Call(string methodName, params object[] args) { }
        public ReturnType Call<ReturnType>(string methodName, params object[] args) => default;
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => default;
        public FieldType GetStatic<FieldType>(string fieldName) => default;
        public void Dispose() { }
        public override string ToString() => m_ClassName;
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
