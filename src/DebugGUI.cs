/*
 * Awake creates the log window and subscribes OnLog to Unity's log event. The null check in
 * InitWindows keeps that subscription single even when AddExtraWindow runs first. Each logged
 * message becomes a LogLine that carries the static tag set just before it. OnGUI draws the log
 * window, then the extra windows in the order they were added.
 */
using System.Collections.Generic;
using Beldero.Utils;
using UnityEngine;

// On-screen debug windows: the log window (lines tagged with the scenario thread that logged them,
// filtered by tag) and the extra windows other scripts add (ScenarioPlayer's scenario window).
[MonoBehaviourSingleton(false, true, true)]
public class DebugGUI : MonoBehaviourSingleton<DebugGUI>
{
    public class LogLine
    {
        public string tag;
        public string text;
        public LogType type;
    }

    public class LogWindow : GuiWindow
    {
        public const int MaxLines = 500;
        public readonly List<LogLine> lines = new List<LogLine>();

        public string filterTag { get; set; }

        public LogWindow() : base("Logs", null)
        {
            windowRect = new Rect(0, 0, 400, 300);
            BodyCallback = DrawBody;
        }

        public IEnumerable<LogLine> Visible()
        {
            foreach (var line in lines)
            {
                // A null or empty filter shows every line; otherwise only lines whose tag matches
                // exactly are shown.
                if (string.IsNullOrEmpty(filterTag) || line.tag == filterTag)
                {
                    yield return line;
                }
            }
        }

        void DrawBody(GuiWindow wnd)
        {
            foreach (var line in Visible())
            {
                GUILayout.Label((line.tag != null ? "[" + line.tag + "] " : "") + line.text);
            }
        }
    }

    static string logTag;

    // The tag of the next log lines (the scenario thread that is logging).
    public static string LogTag
    {
        set { logTag = value; }
    }

    public LogWindow wndLogs;
    readonly List<GuiWindow> extraWindows = new List<GuiWindow>();

    public void InitWindows()
    {
        if (wndLogs == null)
        {
            wndLogs = new LogWindow();
            Application.logMessageReceived += OnLog;
        }
    }

    public void AddExtraWindow(GuiWindow wnd)
    {
        InitWindows();
        if (!extraWindows.Contains(wnd))
        {
            extraWindows.Add(wnd);
        }
    }

    void OnLog(string text, string stackTrace, LogType type)
    {
        // Unity's overloaded null check is true once the component is destroyed, so the handler
        // unsubscribes itself instead of touching the dead window.
        if (this == null)
        {
            Application.logMessageReceived -= OnLog;
            return;
        }
        wndLogs.lines.Add(new LogLine { tag = logTag, text = text, type = type });
        // Keeps the newest 500: adding the 501st line drops the oldest.
        if (wndLogs.lines.Count > LogWindow.MaxLines)
        {
            wndLogs.lines.RemoveAt(0);
        }
        // The tag applies to one message only, so later messages log without a prefix until LogTag
        // is set again.
        logTag = null;
    }

    void Awake()
    {
        InitWindows();
    }

    void OnGUI()
    {
        wndLogs.Draw();
        foreach (var wnd in extraWindows)
        {
            wnd.Draw();
        }
    }

    void OnDestroy()
    {
        Application.logMessageReceived -= OnLog;
    }
}
