// Stand-in for UnityEngine.AndroidJavaObject and AndroidJavaClass: there is no Java side; calls
// return blank values, except moveTaskToBack, which puts the app in the background as a device
// does: the live scripts get OnApplicationPause(true).
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public T GetStatic<T>(string fieldName) =>
            typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)) ? (T)Activator.CreateInstance(typeof(T)) : default;
        public T Call<T>(string methodName, params object[] args)
        {
            if (methodName != "moveTaskToBack") return default;
            PlayerLoop.ApplicationPause(true);
            return (T)(object)true;
        }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
    }
}
