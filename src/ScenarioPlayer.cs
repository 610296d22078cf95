/*
 * Runs scenario threads built from a tree of ScenarioEntry nodes, taken from a Scenario component
 * or parsed from indented text, and holds the global string and object variables the stages share.
 * Init runs once: it calls each stage type's OnScenarioInit, builds the tree and starts the root
 * thread. Update refreshes the time variable and advances every thread's root stage, dropping
 * finished or failing threads and opening the log window after an exception. A debug window lists
 * thread tags as log filters and shows the variables.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

using Beldero.Utils;

using Object = UnityEngine.Object;


public class ScenarioPlayer : MonoBehaviour
{
	#region GlobalVariables
	public static bool SyncTimeRealtime {
		get; set;
	}
	public static AudioSource SyncTimeSound {
		get; set;
	}
	/// <summary>
	/// Audio time when a sync sound is set, so stages follow its playback; otherwise real or scaled
	/// game time.
	/// </summary>
	public static float SyncTime {
		get {
			if (SyncTimeSound != null) {
				return SyncTimeSound.time;
			}
			else {
				return SyncTimeRealtime ? Time.realtimeSinceStartup : Time.time;
			}
		}
	}
	/// <summary>
	/// String variables are keyed as "[name]" and object variables as "{name}"; add_brackets adds
	/// these for the caller.
	/// </summary>
	public static Dictionary<string, string> global_vars = new Dictionary<string, string>();
	public static Dictionary<string, Object> global_obj_vars = new Dictionary<string, Object>();
	
	public static string GetVar(string name, string dflt = "", bool add_brackets = false) {
		if (add_brackets) name = "[" + name + "]";
		string val;
		if (!global_vars.TryGetValue(name, out val)) {
			return dflt;
		}
		return val;
	}
	
	public static int GetIntVar(string name, int dflt = 0, bool add_brackets = false) {
		if (add_brackets) name = "[" + name + "]";
		string val;
		if (!global_vars.TryGetValue(name, out val)) {
			return dflt;
		}
		int ret;
		// Text that is not a whole number, such as "3.5", returns dflt.
		if (!int.TryParse(val, out ret)) {
			return dflt;
		}
		return ret;
	}
	
	public static float GetFloatVar(string name, float dflt = 0f, bool add_brackets = false) {
		if (add_brackets) name = "[" + name + "]";
		string val;
		if (!global_vars.TryGetValue(name, out val)) {
			return dflt;
		}
		return StringUtils.ParseFloat(val, dflt);
	}
	
	public static bool GetBoolVar(string name, bool dflt = false, bool add_brackets = false) {
		if (add_brackets) name = "[" + name + "]";
		string val;
		if (!global_vars.TryGetValue(name, out val)) {
			return dflt;
		}
		int ret;
		// Stored as "1" or "0". Any non-zero integer reads true, while text such as "true" falls
		// back to dflt.
		if (!int.TryParse(val, out ret)) {
			return dflt;
		}
		return ret != 0;
	}
	
	public static Object GetObjVar(string name, Object dflt=null, bool add_brackets = false) {
		if (add_brackets) name = "{" + name + "}";
		Object val;
		if (!global_obj_vars.TryGetValue(name, out val)) {
			return dflt;
		}
		return val;
	}
	
	public static void SetVar(string name, string v, bool add_brackets = false) {
		if (add_brackets) name = "[" + name + "]";
		global_vars[name] = v;
	}
	
	public static void SetIntVar(string name, int v, bool add_brackets = false) {
		if (add_brackets) name = "[" + name + "]";
		global_vars[name] = v.ToString();
	}
	
	public static void SetFloatVar(string name, float v, bool add_brackets = false) {
		if (add_brackets) name = "[" + name + "]";
		global_vars[name] = StringUtils.PrintFloat(v);
	}
	
	public static void SetBoolVar(string name, bool v, bool add_brackets = false) {
		if (add_brackets) name = "[" + name + "]";
		global_vars[name] = (v ? 1 : 0).ToString();
	}
	
	public static void SetObjVar(string name, Object v, bool add_brackets = false) {
		if (add_brackets) name = "{" + name + "}";
		global_obj_vars[name] = v;
	}
	
	public static void UpdateTimeVars() {
		// The key is passed already bracketed.
		SetFloatVar("[Time.time]", SyncTime);
	}
	#endregion
	
	void Init() {
		// Awake (with InitOnAwake) and Start may both call this; only the first call proceeds.
		if (initialized) return;
		initialized = true;
		UpdateTimeVars();
		foreach (var info in ScenarioStages.StageInfos)
		{
			if (info.Value.OnScenarioInit != null)
				info.Value.OnScenarioInit();
		}
		scenario = GetComponent<Scenario>();
		// Without a Scenario component, the text source is used.
		if (scenario == null) {
			UseText = true;
		}
		if (UseText) {
			root_entry = new ScenarioEntry(string.Empty);
			root_entry.subentries = new List<ScenarioEntry>();
			ParseSourceCode();
		}
		else {
			root_entry = scenario.root_entry;
		}
		
		AddRootStageThread(true);
	}
	
	public static HashSet<string> all_thread_tags = new HashSet<string>();
	
	[System.Serializable]
	public class ScenarioWindow : Beldero.Utils.GuiWindow
	{
		#region STYLES
		static GUIStyle btn_style;
		#endregion
		
		public ScenarioWindow() : base(null, null)
		{
			title = "Scenarios";
			
			windowRect = new Rect(0, 0, 200, 200);
			Center();
			
			BodyCallback = Draw_Body;
		}
		
		void InitStyles() {
			if (btn_style == null) {
				btn_style = new GUIStyle(GUI.skin.button);
				btn_style.alignment = TextAnchor.MiddleLeft;
				btn_style.margin = new RectOffset(0, 0, 0, 0);
			}
		}
		
		void Draw_Body(GuiWindow wnd)
		{
			InitStyles();
			string filterTag = MonoBehaviourSingleton<DebugGUI>.Instance.wndLogs.filterTag;
			foreach (var tag in all_thread_tags) {
				// Toggles act as radio buttons: ticking a tag makes it the log filter, and
				// unticking the active one clears it.
				bool _was = tag == filterTag;
				bool b = GUILayout.Toggle(_was, tag, btn_style, GUILayout.ExpandWidth(false));
				if (b && !_was) {
					filterTag = tag;
				}
				else if (!b) {
					if (_was) {
						filterTag = null;
					}
				}
			}
			MonoBehaviourSingleton<DebugGUI>.Instance.wndLogs.filterTag = filterTag;
			foreach (var variable in ScenarioPlayer.global_vars) {
				GUILayout.Label(variable.Key + " := " + variable.Value);
			}
			foreach (var variable in ScenarioPlayer.global_obj_vars) {
				GUILayout.Label(variable.Key + " := " + (variable.Value != null ? variable.Value.name : "null"));
			}
		}
	}
	
	public ScenarioWindow wndScenario;
	
	public bool PrintTrace = false;
	public bool InitOnAwake = false;
	
	public bool UseText = false;
	public bool UseBracketComments = false;
	public TextWithFields source_code;
	
	[System.NonSerialized]
	internal List<ScenarioThread> threads = new List<ScenarioThread>();
	
	bool initialized = false;
	
	Scenario scenario;
	ScenarioEntry root_entry;
	
	void ParseSourceCode()
	{
		// Each line becomes an entry whose depth is its count of leading whitespace elements. An
		// &object=N tag attaches source_code.objects[N] when N is in range, and also ends the
		// indentation.
		var nobjs = source_code.objects.Length;
		var entry_stack = new List<ScenarioEntry>();
		var level_stack = new List<int>();
		entry_stack.Add(root_entry);
		level_stack.Add(-1);
		foreach (var line in source_code.lines) {
			bool spaces = true;
			int level = 0;
			var value_buf = new StringBuilder();
			var entry = new ScenarioEntry(string.Empty);
			entry.subentries = new List<ScenarioEntry>();
			Object obj = null;
			foreach (var el in TextWithFields.ParseElements(line)) {
				if (TextWithFields.IsMeta(el)) {
					if (TextWithFields.IsTag(el, "&object=")) {
						var data = el;
						TextWithFields.TagAndData(ref data);
						int x;
						if (!int.TryParse(data, out x)) {
							x = -1;
						}
						if (x >= 0 && x < nobjs) {
							obj = source_code.objects[x];
						}
						spaces = false;
					}
				}
				else {
					if (spaces) {
						spaces = char.IsWhiteSpace(el, 0);
						if (spaces) {
							++level;
						}
					}
					if (!spaces) {
						value_buf.Append(el);
					}
				}
			}
			
			// Lines holding only whitespace are skipped.
			if (spaces) continue;
			
			entry.val_data = value_buf.ToString();
			entry.obj_data = obj;
			
			// Stack of open parents with their levels, root at -1. Example: "a" (0) goes under
			// root, "  b" (2) under a, then "c" (0) pops b and replaces a as root's child. A level
			// between two open ones, such as 1 after 0 and 2, nests under the level-0 entry.
			while (level < level_stack[level_stack.Count - 1]) {
				entry_stack.RemoveAt(entry_stack.Count - 1);
				level_stack.RemoveAt(level_stack.Count - 1);
			}
			
			ScenarioEntry top_entry;
			if (level > level_stack[level_stack.Count - 1]) {
				// nested level further
				// append both
				top_entry = entry_stack[entry_stack.Count - 1];
				entry_stack.Add(entry);
				level_stack.Add(level);
			}
			else {
				// replace top level
				top_entry = entry_stack[entry_stack.Count - 2];
				entry_stack[entry_stack.Count - 1] = entry;
			}
			top_entry.subentries.Add(entry);
		}
	}
	
	/// <summary>
	/// Wraps the whole tree in a nested stage with empty substitution maps and a new untagged
	/// thread; update runs its first step at once.
	/// </summary>
	public void AddRootStageThread(bool update = false) {
		UpdateTimeVars();
		var new_stageo = ScenarioStages.Stage_Nested.Create(null, root_entry);
		var new_stage = new_stageo as ScenarioStages.Stage_Nested;
		new_stage.substitutes = new Dictionary<string, string>();
		new_stage.obj_substitutes = new Dictionary<string, Object>();
		new_stage.scenario_player = this;
		new_stage.scenario_thread = new ScenarioThread(string.Empty, new_stage);
		new_stage.Init(string.Empty);
		threads.Add(new_stage.scenario_thread);
		if (update) new_stage.Update();
	}
	
	void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
		// Additive loads are ignored; only single-mode loads reach the stage hooks.
		if (mode != LoadSceneMode.Single)
			return;
		UpdateTimeVars();
		foreach (var kvp in ScenarioStages.StageInfos)
		{
			if (kvp.Value.OnLevelWasLoaded != null)
				kvp.Value.OnLevelWasLoaded();
		}
	}
	
	void Awake()
	{
		var dbg = MonoBehaviourSingleton<DebugGUI>.Instance;
		if (dbg != null && wndScenario == null)
		{
			wndScenario = new ScenarioWindow();
			dbg.AddExtraWindow(wndScenario);
		}
		
		// Unsubscribed in OnDestroy so no callback reaches a destroyed player.
		SceneManager.sceneLoaded += OnSceneLoaded;
		
		if (InitOnAwake) Init();
	}
	
	void Start()
	{
		Init();
	}
	
	void OnDestroy()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
	}
	
	void Update()
	{
		bool finished = false;
		UpdateTimeVars();
		
		bool error = false;
		// Count is read on each pass, so threads added while updating also run this frame.
		for (int i = 0; i < threads.Count; i++)
		{
			var thread = threads[i];
			try {
				thread.root_stage.Update();
			}
			catch (System.Exception ex) {
				error = true;
				// Tags the log with the failing thread for filtering, then marks the thread
				// finished so it is removed below.
				DebugGUI.LogTag = thread.tag;
				if (UnityEngine.Debug.isDebugBuild) {
					UnityEngine.Debug.LogException(ex);
				}
				thread.root_stage.is_finished = true;
			}

			if (thread.root_stage.is_finished)
				finished = true;
		}
		
		var dbg = error ? MonoBehaviourSingleton<DebugGUI>.Instance : null;
		if (dbg != null) {
			dbg.InitWindows();
			// Opens the log at half the screen, scrolled to the end, so the new exception is in
			// view.
			if (!dbg.wndLogs.is_visible) {
				var wnd_log_rect = dbg.wndLogs.windowRect;
				wnd_log_rect.width = Screen.width * 0.5f;
				wnd_log_rect.height = Screen.height * 0.5f;
				dbg.wndLogs.windowRect = wnd_log_rect;
				dbg.wndLogs.scrollPosition = new Vector2(0, float.MaxValue);
				dbg.wndLogs.Show();
			}
		}
		
		if (finished)
		{
			// Iterates backwards so removals don't shift indices not yet visited.
			for (int i = threads.Count - 1; i >= 0; i--)
			{
				var thread = threads[i];
				if (thread.root_stage.is_finished)
				{
					threads.RemoveAt(i);
				}
			}
		}
	}
	
	void OnGUI()
	{
		for (int i = 0; i < threads.Count; i++)
		{
			threads[i].root_stage.OnGUI();
		}
	}
}
