// Part of the Unity engine stand-in: replaces Unity's splash screen state and the Android Java bridge (AndroidJavaObject/AndroidJavaClass).
namespace UnityEngine.Rendering
{
    // The player's splash screen: it shows for the first Host.SplashSeconds (2 s, Unity's default logo duration) of
    // the run's real time after start, then is over.
    public static class SplashScreen
    {
        public const float DefaultSeconds = 2f;
        internal static float seconds = DefaultSeconds;

        public static bool isFinished
        {
            get { return Time.realtimeSinceStartup >= seconds; }
        }
    }
}

namespace UnityEngine
{
    // There is no Android (no Java VM) here: the bridge reaches nothing, calls do nothing and return default values,
    // so the code's "can't get ..." branches run.
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args)
        {
        }

        public T Get<T>(string fieldName)
        {
            return default(T);
        }

        public void CallStatic(string methodName, params object[] args)
        {
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return default(T);
        }

        public T GetStatic<T>(string fieldName)
        {
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
