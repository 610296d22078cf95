// Part of the Unity engine stand-in: replaces UnityEngine.Debug (log to standard output and Host.Log) and Assertions.Assert.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error, Assert, Warning, Log, Exception
    }

    public static class Debug
    {
        /// <summary>
        /// Always true here; Unity gives false in player builds made without the development
        /// option.
        /// </summary>
        public static bool isDebugBuild
        {
            get { return true; }
        }

        public static void Log(object message)
        {
            Write("", message);
        }

        public static void Log(object message, Object context)
        {
            Write("", message);
        }

        public static void LogWarning(object message)
        {
            Write("[Warning] ", message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write("[Warning] ", message);
        }

        public static void LogError(object message)
        {
            Write("[Error] ", message);
        }

        public static void LogError(object message, Object context)
        {
            Write("[Error] ", message);
        }

        public static void LogException(Exception exception)
        {
            LogException(exception, null);
        }

        // One line on standard output; the stack trace goes to standard error.
        public static void LogException(Exception exception, Object context)
        {
            if (exception == null)
            {
                return;
            }
            Write("[Exception] ", exception.GetType().Name + ": " + exception.Message);
            if (Host.EchoLog)
            {
                Console.Error.WriteLine(exception);
            }
        }

        /// <summary>
        /// These DrawLine overloads do nothing here; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        static void Write(string prefix, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            // Line breaks become spaces here, unlike Unity, which keeps multi-line messages.
            Host.AddLogLine(prefix + text.Replace("\r\n", "\n").Replace('\n', ' ').TrimEnd());
            Application.RaiseLog(text, prefix == "" ? LogType.Log : prefix == "[Warning] " ? LogType.Warning : prefix == "[Error] " ? LogType.Error : LogType.Exception);
        }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsFalse(bool condition)
        {
            IsFalse(condition, null);
        }

        public static void IsFalse(bool condition, string message)
        {
            if (condition)
            {
                Debug.LogError("Assertion failure. Value was True. Expected: False" + (message == null ? "" : " " + message));
            }
        }
    }
}
