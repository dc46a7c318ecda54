// Stand-in for the Unity engine's Java bridge on an Android device: the activity and its phone
// service, whose identifiers the host or a test gives in AndroidDevice. Not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// What the phone service answers; an identifier that is not given throws, as a failing Java
    /// call does.
    /// </summary>
    public static class AndroidDevice
    {
        public static readonly Dictionary<int, string> Imei = new Dictionary<int, string>();
        public static string Meid;
    }

    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message)
        {
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        protected readonly string javaName;

        internal AndroidJavaObject(string javaName)
        {
            this.javaName = javaName;
        }

        public T Call<T>(string methodName, params object[] args)
        {
            if (javaName == "activity" && methodName == "getSystemService")
                return (T)(object)new AndroidJavaObject((string)args[0]);
            if (javaName == "phone" && methodName == "getImei" && AndroidDevice.Imei.ContainsKey((int)args[0]))
                return (T)(object)AndroidDevice.Imei[(int)args[0]];
            if (javaName == "phone" && methodName == "getMeid" && AndroidDevice.Meid != null)
                return (T)(object)AndroidDevice.Meid;
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + javaName + "." + methodName);
        }

        // The stand-in holds no Java reference to release.
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }

        public T GetStatic<T>(string fieldName)
        {
            if (javaName == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
                return (T)(object)new AndroidJavaObject("activity");
            throw new AndroidJavaException("java.lang.NoSuchFieldError: " + javaName + "." + fieldName);
        }
    }
}
