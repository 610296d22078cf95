// Part of the Unity engine stand-in: replaces Unity's splash screen state and the Android Java bridge (AndroidJavaObject/AndroidJavaClass).
namespace UnityEngine.Rendering
{
    // The player shows no splash screen here, so it is always over.
    public static class SplashScreen
    {
        public static bool isFinished
        {
            get { return true; }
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
