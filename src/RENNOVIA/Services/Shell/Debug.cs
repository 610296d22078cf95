/*
 * Shadows UnityEngine.Debug inside this namespace, so the Debug.Log calls in these files join all
 * their arguments into one string before logging. Start keeps the object across scene loads and
 * copies TextUI into the static _textUI.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RENNOVIA.Services.Shell
{
    public class Debug : GlobalSingletonBehaviour<Debug>
    {
        public static Text _textUI;
        public Text TextUI;

        public void Start()
        {
            DontDestroyOnLoad(gameObject);
            Debug._textUI = Debug.instance.TextUI;
        }
        
        public static void Log(params object[] message)
        {
            // For example, Log("a", 1, " b") logs "a1 b". Null arguments become empty text.
            UnityEngine.Debug.Log(string.Concat(message));
        }

        public static void LogError(params object[] message)
        {
            UnityEngine.Debug.LogError(string.Concat(message));
        }
    }
}
