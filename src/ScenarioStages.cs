/*
 * Interprets a tree of scenario entries as stages driven by repeated Update and OnGUI calls. A
 * Stage_Nested turns each sub-entry's text into a stage through StageInfos, initialises it, which
 * runs the command once, and then updates it until is_finished, taking up to 1000 steps per call.
 * Flow control goes through the ScenarioThread found up the parent chain: goto, loop, stop and end
 * set fields on it, and each enclosing block checks them on its next step and then jumps or
 * finishes. Stage_Draw keeps one active instance in a static field, and the static Next and Prev
 * calls drive it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Beldero.Utils;
using UnityEngine;
using Object = UnityEngine.Object;

// The scenario interpreter: each ScenarioEntry line is a command ("name arg arg..."), its sub-entries a
// nested block. Stages run over frames inside ScenarioThreads (goto/label, loop, stop), use the global
// vars ("[name]" arguments), ScenarioUtils, SuperCam2 focus, the drawing steps and the end event.
public static class ScenarioStages
{
    /// <summary>
    /// Create is called each time a command line runs, so every run gets a fresh stage;
    /// OnLevelWasLoaded is a reset hook, and in this table only draw sets it.
    /// </summary>
    public class StageInfo
    {
        public Func<Stage> Create;
        public Action OnScenarioInit;
        public Action OnLevelWasLoaded;

        public StageInfo(Func<Stage> create, Action onLevelWasLoaded = null)
        {
            Create = create;
            OnLevelWasLoaded = onLevelWasLoaded;
        }
    }

    /// <summary>
    /// Keys must be lower case because Make lowercases the command name before the lookup; label
    /// maps to the plain Stage, and goto/loop and show/hide each share one class that a field set
    /// in the factory tells apart.
    /// </summary>
    public static readonly Dictionary<string, StageInfo> StageInfos = new Dictionary<string, StageInfo>
    {
        { "do", new StageInfo(() => new Stage_Nested()) },
        { "repeat", new StageInfo(() => new Stage_Repeat()) },
        { "thread", new StageInfo(() => new Stage_Thread()) },
        { "label", new StageInfo(() => new Stage()) },
        { "goto", new StageInfo(() => new Stage_Goto()) },
        { "loop", new StageInfo(() => new Stage_Goto { loop = true }) },
        { "stop", new StageInfo(() => new Stage_Stop()) },
        { "wait", new StageInfo(() => new Stage_Wait()) },
        { "set", new StageInfo(() => new Stage_Set()) },
        { "log", new StageInfo(() => new Stage_Log()) },
        { "show", new StageInfo(() => new Stage_Show { state = true }) },
        { "hide", new StageInfo(() => new Stage_Show { state = false }) },
        { "play", new StageInfo(() => new Stage_Play()) },
        { "sound", new StageInfo(() => new Stage_Sound()) },
        { "focuson", new StageInfo(() => new Stage_Focuson()) },
        { "draw", new StageInfo(() => new Stage_Draw(), Stage_Draw.Reset) },
        { "trigger_next", new StageInfo(() => new Stage_TriggerNext()) },
        { "end", new StageInfo(() => new Stage_End()) },
    };

    public static event Action GuiReactionTriggerNext;

    // A command that is done as soon as it has run (label, and the base of the others).
    public class Stage
    {
        public ScenarioPlayer scenario_player;
        public Stage parent;
        public ScenarioEntry entry;
        protected string[] args = new string[0];

        public bool is_finished { get; set; }

        /// <summary>
        /// Walks the parents up to the Stage_Nested that owns a scenario_thread; a chain without
        /// one gives null.
        /// </summary>
        public virtual ScenarioThread thread
        {
            get { return parent != null ? parent.thread : null; }
        }

        /// <summary>
        /// The search starts at the parent, so a Stage_Nested's block is the block around it, not
        /// itself.
        /// </summary>
        protected Stage_Nested block
        {
            get
            {
                var p = parent;
                while (p != null && !(p is Stage_Nested))
                {
                    p = p.parent;
                }
                return (Stage_Nested)p;
            }
        }

        public virtual void Init(string text)
        {
            // Spaces and tabs split the arguments and empty parts are dropped, so "a  b\t c" gives
            // three; Run follows at once, so a command acts while it is being made, before its
            // first Update.
            args = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            Run();
        }

        protected virtual void Run()
        {
        }

        public virtual void Update()
        {
            is_finished = true;
        }

        public virtual void OnGUI()
        {
        }

        // An argument: "[name]" is a global var, "$name" a block substitute, anything else itself.
        protected string Arg(int i, string dflt = "")
        {
            if (i >= args.Length)
            {
                return dflt;
            }
            string a = args[i];
            string v;
            var b = block;
            // The raw word is the key, "$" included: after "set $n 5", an argument "$n" in the
            // same block reads "5".
            if (b != null && b.substitutes != null && b.substitutes.TryGetValue(a, out v))
            {
                return v;
            }
            // A bracketed word is handed to GetVar as both the name and the second argument; a
            // word with no brackets and no substitute comes back unchanged.
            return a.StartsWith("[") && a.EndsWith("]") ? ScenarioPlayer.GetVar(a, a) : a;
        }

        protected float FloatArg(int i, float dflt)
        {
            float f;
            // Invariant culture: "1.5" parses, while "1,5" does not and, like a missing argument,
            // gives dflt.
            return float.TryParse(Arg(i), NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : dflt;
        }

        protected bool HasFlag(string flag)
        {
            return Array.IndexOf(args, flag) >= 0;
        }

        // The entry's object, or "{name}" from the global object vars or the block's object substitutes.
        protected GameObject Target(ScenarioEntry e = null)
        {
            e = e ?? entry;
            // An object set on the entry wins; only without one are the "{name}" arguments looked
            // at, and when there are several the last one decides.
            Object o = e.obj_data;
            if (o == null)
            {
                var b = block;
                foreach (var a in args)
                {
                    if (a.StartsWith("{") && a.EndsWith("}"))
                    {
                        if (b == null || b.obj_substitutes == null || !b.obj_substitutes.TryGetValue(a, out o))
                        {
                            o = ScenarioPlayer.GetObjVar(a);
                        }
                    }
                }
            }
            var c = o as Component;
            return c != null ? c.gameObject : o as GameObject;
        }

        protected void Log(string text, bool error = false)
        {
            // The tag is set before every message so the log line carries the current thread's
            // tag, or none outside a thread.
            DebugGUI.LogTag = thread != null ? thread.tag : null;
            if (error)
            {
                Debug.LogError(text);
            }
            else
            {
                Debug.Log(text);
            }
        }
    }

    // Runs its sub-entries one after another; several quick commands run in the same frame.
    public class Stage_Nested : Stage
    {
        /// <summary>
        /// After Init these are the same dictionaries as the enclosing block's, so a "set $name" in
        /// an inner do changes them for the outer block too; threads get copies.
        /// </summary>
        public Dictionary<string, string> substitutes;
        public Dictionary<string, Object> obj_substitutes;
        public ScenarioThread scenario_thread;
        protected List<ScenarioEntry> body;
        int index;
        Stage current;

        public static Stage Create(Stage parent, ScenarioEntry entry)
        {
            var stage = new Stage_Nested { parent = parent, entry = entry };
            if (parent != null)
            {
                stage.scenario_player = parent.scenario_player;
            }
            return stage;
        }

        public override ScenarioThread thread
        {
            get { return scenario_thread ?? base.thread; }
        }

        public override void Init(string text)
        {
            base.Init(text);
            var outer = block;
            // Dictionaries set beforehand, such as a thread root's copies, are kept; otherwise the
            // outer block's are reused, or new ones are made at the top.
            substitutes = substitutes ?? (outer != null ? outer.substitutes : new Dictionary<string, string>());
            obj_substitutes = obj_substitutes ?? (outer != null ? outer.obj_substitutes : new Dictionary<string, Object>());
            body = entry != null && entry.subentries != null ? entry.subentries : new List<ScenarioEntry>();
            index = 0;
            current = null;
            is_finished = false;
        }

        public override void Update()
        {
            var th = thread;
            // The step cap lets a run of instant commands such as set or log finish in one frame,
            // while a loop made only of such commands still returns after 1000 steps.
            for (int steps = 0; steps < 1000 && !is_finished; steps++)
            {
                if (th.stop_scenario)
                {
                    is_finished = true;
                    return;
                }
                // A pending goto or loop is tried at this level first; when this block has no such
                // label it finishes, and the block around it searches on its own next step.
                if ((th.goto_label.Length > 0 || th.goto_loop) && !Jump(th))
                {
                    is_finished = true;
                    return;
                }
                if (current == null)
                {
                    if (index >= body.Count)
                    {
                        is_finished = true;
                        return;
                    }
                    current = Make(body[index++]);
                    if (current == null)
                    {
                        // Comments and unknown commands make no stage; the entry is still used up
                        // and the step still counts toward the cap.
                        continue;
                    }
                }
                // A new stage gets its first Update in the same step, so "wait 0" or "set" ends
                // without waiting a frame.
                current.Update();
                if (!current.is_finished)
                {
                    return;
                }
                current = null;
            }
        }

        public override void OnGUI()
        {
            if (current != null)
            {
                current.OnGUI();
            }
        }

        // A goto finds its label in this block, or leaves it for the outer one; a loop restarts this block.
        bool Jump(ScenarioThread th)
        {
            // An empty label with the loop flag means loop: the innermost block holding the loop
            // line starts again from its first entry.
            if (th.goto_label.Length == 0)
            {
                th.goto_loop = false;
                index = 0;
                current = null;
                return true;
            }
            for (int i = 0; i < body.Count; i++)
            {
                // Each line is compared by its raw first two words, case-sensitively, and the
                // first matching label wins; running goes on after it, so with body "log a",
                // "label x", "log b", goto x sets index 2.
                var words = body[i].val_data.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 1 && words[0] == "label" && words[1] == th.goto_label)
                {
                    th.SetGoto(string.Empty);
                    index = i + 1;
                    current = null;
                    return true;
                }
            }
            // Only a block with no parent, a thread root, reports a missing label and clears it;
            // inner blocks leave it set for their outer block.
            if (parent == null)
            {
                Log("Scenario: no label '" + th.goto_label + "'", true);
                th.SetGoto(string.Empty);
            }
            return false;
        }

        Stage Make(ScenarioEntry e)
        {
            string text = e.val_data.Trim();
            if (text.Length == 0 || text.StartsWith("//") || text.StartsWith("#")
                || (scenario_player != null && scenario_player.UseBracketComments && text.StartsWith("(") && text.EndsWith(")")))
            {
                return null;
            }
            int space = text.IndexOfAny(new[] { ' ', '\t' });
            string name = space < 0 ? text : text.Substring(0, space);
            StageInfo info;
            if (!StageInfos.TryGetValue(name.ToLowerInvariant(), out info))
            {
                Log("Scenario: unknown command '" + text + "'", true);
                return null;
            }
            if (scenario_player != null && scenario_player.PrintTrace)
            {
                Log("Scenario: " + text);
            }
            var stage = info.Create();
            stage.parent = this;
            stage.entry = e;
            stage.scenario_player = scenario_player;
            // Only the text after the first space or tab reaches Init: "play jump 2 nowait" gives
            // name "play" with arguments "jump 2 nowait".
            stage.Init(space < 0 ? string.Empty : text.Substring(space + 1));
            return stage;
        }
    }

    // repeat N: runs its block N times.
    public class Stage_Repeat : Stage_Nested
    {
        int done;

        public override void Update()
        {
            base.Update();
            // done counts finished passes and the count is read again on each pass; the count is
            // truncated and the first pass always runs, so "repeat 2.7" runs twice and "repeat 0"
            // once; stop or a pending goto ends the repeat.
            if (is_finished && !thread.stop_scenario && thread.goto_label.Length == 0 && ++done < (int)FloatArg(0, 1))
            {
                Init(string.Join(" ", args));
            }
        }
    }

    // thread NAME: starts its block as a new thread of the scenario player and goes on at once.
    public class Stage_Thread : Stage
    {
        protected override void Run()
        {
            // The thread's root has no parent, so its stages end their block search there; its
            // substitutes are copies, so sets inside the thread do not reach the starting block.
            var root = (Stage_Nested)Stage_Nested.Create(null, entry);
            root.scenario_player = scenario_player;
            var outer = block;
            root.substitutes = new Dictionary<string, string>(outer.substitutes);
            root.obj_substitutes = new Dictionary<string, Object>(outer.obj_substitutes);
            root.scenario_thread = new ScenarioThread(Arg(0), root);
            root.Init(string.Empty);
            scenario_player.threads.Add(root.scenario_thread);
        }
    }

    // goto LABEL / loop (restart the enclosing block).
    public class Stage_Goto : Stage
    {
        public bool loop;

        protected override void Run()
        {
            // goto leaves the label on the thread; loop sets an empty label plus the loop flag,
            // which Stage_Nested.Jump reads as a restart.
            thread.SetGoto(loop ? string.Empty : Arg(0), loop);
        }
    }

    public class Stage_Stop : Stage
    {
        protected override void Run()
        {
            thread.stop_scenario = true;
        }
    }

    // wait SECONDS
    public class Stage_Wait : Stage
    {
        float until;

        protected override void Run()
        {
            until = Time.time + FloatArg(0, 0f);
        }

        public override void Update()
        {
            is_finished = Time.time >= until;
        }
    }

    // set [var] value / set {var} (the entry's object) / set $name value (block substitute)
    public class Stage_Set : Stage
    {
        protected override void Run()
        {
            string name = args.Length > 0 ? args[0] : string.Empty;
            if (name.StartsWith("{"))
            {
                ScenarioPlayer.SetObjVar(name, entry.obj_data);
            }
            else if (name.StartsWith("$"))
            {
                block.substitutes[name] = Arg(1);
            }
            else
            {
                ScenarioPlayer.SetVar(name, Arg(1));
            }
        }
    }

    public class Stage_Log : Stage
    {
        protected override void Run()
        {
            var words = new string[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                words[i] = Arg(i);
            }
            Log(string.Join(" ", words));
        }
    }

    public class Stage_Show : Stage
    {
        public bool state;

        protected override void Run()
        {
            Target().SetActive(state);
        }
    }

    // play ANIM [speed] [nowait] [unhide]: the animation (and its sound) on the entry's object.
    public class Stage_Play : Stage
    {
        AnimBasic anim;
        float until;

        protected override void Run()
        {
            anim = ScenarioUtils.PlayWithSound(Target(), Arg(0), FloatArg(1, 1f), false, WrapMode.Default, 1f, HasFlag("unhide"));
            // The wait is the clip length divided by the absolute value of speed times
            // ScenarioUtils.AnimSpeed, with the divisor at least 0.001: length 2, speed 0.5 and
            // AnimSpeed 1 give 4 seconds; nowait or no animation gives 0, so the stage ends at
            // once.
            until = anim != null && !HasFlag("nowait") ? Time.time + anim.length / Mathf.Max(Mathf.Abs(FloatArg(1, 1f) * ScenarioUtils.AnimSpeed), 0.001f) : 0f;
        }

        public override void Update()
        {
            is_finished = Time.time >= until;
        }
    }

    // sound NAME [volume]: a clip from Resources, or the entry's AudioClip.
    public class Stage_Sound : Stage
    {
        protected override void Run()
        {
            // With an AudioClip on the entry the first argument is the volume; otherwise the first
            // is the clip name and the second is the volume.
            var clip = entry.obj_data as AudioClip;
            if (clip != null)
            {
                ScenarioUtils.PlaySound(clip, FloatArg(0, 1f));
            }
            else
            {
                ScenarioUtils.PlaySound(Arg(0), FloatArg(1, 1f));
            }
        }
    }

    // focuson [time] [size] [size_small] [noint]: the camera flies to the entry's object and those of its sub-entries.
    public class Stage_Focuson : Stage
    {
        float until;

        protected override void Run()
        {
            var objects = new List<GameObject>();
            if (Target() != null)
            {
                objects.Add(Target());
            }
            for (int i = 0; i < entry.subentries_count; i++)
            {
                var go = Target(entry.subentries[i]);
                if (go != null)
                {
                    objects.Add(go);
                }
            }
            float time = FloatArg(0, ScenarioPlayer_Focuson.time);
            MonoBehaviourSingleton<SuperCam2>.Instance.focuson(time, FloatArg(1, ScenarioPlayer_Focuson.size), FloatArg(2, ScenarioPlayer_Focuson.size_small),
                HasFlag("noint"), ScenarioPlayer_Focuson.hpos, ScenarioPlayer_Focuson.hpos_small, ScenarioPlayer_Focuson.vpos, ScenarioPlayer_Focuson.vpos_small, objects.ToArray());
            until = Time.time + time;
        }

        public override void Update()
        {
            is_finished = Time.time >= until;
        }
    }

    // draw: each sub-entry is a drawing step whose own block runs when the child reaches it with the
    // next/prev arrows (DrawingUIController); next on the last step ends the stage.
    public class Stage_Draw : Stage
    {
        public static bool trigger_random_color;
        /// <summary>
        /// One draw stage for all players: a newer draw replaces it, and only this one is driven by
        /// the static Next and Prev calls.
        /// </summary>
        static Stage_Draw active;
        int step;
        Stage_Nested running;

        static Stage_Draw Active
        {
            get { return active != null && active.scenario_player != null && !active.is_finished ? active : null; }
        }

        /// <summary>
        /// True while the current step's block is still running; NextSequence and PrevSequence do
        /// nothing then.
        /// </summary>
        public static bool IsTransitionaryState
        {
            get { return Active != null && Active.running != null; }
        }

        public static bool NextIsPossible
        {
            get { return Active != null; }
        }

        public static bool PrevIsPossible
        {
            get { return Active != null && Active.step > 0; }
        }

        public static void NextSequence()
        {
            if (NextIsPossible && !IsTransitionaryState)
            {
                active.Go(active.step + 1);
            }
        }

        public static void PrevSequence()
        {
            if (PrevIsPossible && !IsTransitionaryState)
            {
                active.Go(active.step - 1);
            }
        }

        public static void Reset()
        {
            active = null;
            trigger_random_color = false;
        }

        protected override void Run()
        {
            active = this;
            Go(0);
        }

        void Go(int i)
        {
            step = i;
            // Any index at or past the count ends the stage: with 3 steps, Next at step 2 gives
            // Go(3).
            if (i >= entry.subentries_count)
            {
                running = null;
                is_finished = true;
                return;
            }
            // The step block's parent is this stage, so its thread, outer block and substitutes
            // come from the draw stage's chain.
            running = (Stage_Nested)Stage_Nested.Create(this, entry.subentries[i]);
            running.Init(string.Empty);
        }

        public override void Update()
        {
            if (running != null)
            {
                running.Update();
                if (running.is_finished)
                {
                    running = null;
                }
            }
            // After a step's block ends the stage stays unfinished, waiting for Next; stop, goto
            // or loop end it so that an outer block can act on them.
            if (thread.stop_scenario || thread.goto_label.Length > 0 || thread.goto_loop)
            {
                is_finished = true;
            }
            if (is_finished && active == this)
            {
                active = null;
            }
        }

        public override void OnGUI()
        {
            if (running != null)
            {
                running.OnGUI();
            }
        }
    }

    // trigger_next [random_color]: tells the drawing UI to go on (and to pick a random colour).
    public class Stage_TriggerNext : Stage
    {
        protected override void Run()
        {
            if (HasFlag("random_color"))
            {
                Stage_Draw.trigger_random_color = true;
            }
            if (GuiReactionTriggerNext != null)
            {
                GuiReactionTriggerNext();
            }
        }
    }

    // end: the scenario is over; its listeners (LogoTap, DrawingUIController) hear the end event.
    public class Stage_End : Stage
    {
        public const string EventName = "ScenarioStages.Stage_End";

        protected override void Run()
        {
            thread.stop_scenario = true;
            // The end event is broadcast only when its name is in Messenger.eventTable; the thread
            // stops either way.
            if (Messenger.eventTable.ContainsKey(EventName))
            {
                Messenger.Broadcast(EventName);
            }
        }
    }
}
