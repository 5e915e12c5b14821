// Stand-in for the Unity engine's Android bridge (not the engine itself): there is no Java here, so every call is logged and answers the type's default value.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string _className;

        public AndroidJavaObject(string className, params object[] args)
        {
            _className = className;
            Debug.Log("AndroidJavaObject: new " + className + " (no Java here)");
        }

        protected static T Answer<T>(string what, string className, string name)
        {
            Debug.Log("AndroidJava: " + what + " " + className + "." + name + " (no Java here): default value");
            return default(T);
        }

        public void Call(string methodName, params object[] args)
        {
            Answer<object>("Call", _className, methodName);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return Answer<T>("Call", _className, methodName);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Answer<object>("CallStatic", _className, methodName);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Answer<T>("CallStatic", _className, methodName);
        }

        public T Get<T>(string fieldName)
        {
            return Answer<T>("Get", _className, fieldName);
        }

        public T GetStatic<T>(string fieldName)
        {
            return Answer<T>("GetStatic", _className, fieldName);
        }

        public void Set<T>(string fieldName, T value)
        {
            Answer<object>("Set", _className, fieldName);
        }

        public void SetStatic<T>(string fieldName, T value)
        {
            Answer<object>("SetStatic", _className, fieldName);
        }

        /// <summary>
        /// Empty here; in Unity, Dispose releases the reference to the Java object.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
