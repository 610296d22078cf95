/*
 * Holds one named thread of a scenario: its root stage, a tag built from the player's name plus
 * the optional thread name, and goto flags set through SetGoto.
 */
using System;
using System.Linq;
using Beldero;
using Beldero.Utils;
using UnityEngine;

public class ScenarioThread
{
	internal bool stop_scenario;
	internal bool goto_loop;
	internal string goto_label = string.Empty;

	public ScenarioThread(string name, ScenarioStages.Stage stage)
	{
		this.name = name;
		this.root_stage = stage;
		// With player "Intro" and name "A", the tag is "Intro (A)".
		this.tag = root_stage.scenario_player.name;

		if (!string.IsNullOrEmpty(name)) {
			tag += " (" + name + ")";
		}

		// The tag is added only once, so the shared list keeps no duplicates.
		if (!ScenarioPlayer.all_thread_tags.Contains(tag)) {
			ScenarioPlayer.all_thread_tags.Add(tag);
		}
	}
	public string name { get; private set; }
	
	public ScenarioStages.Stage root_stage { get; private set; }
	public string tag { get; private set; }

	public void SetGoto(string goto_label, bool goto_loop = false)
	{
		this.goto_label = goto_label;
		this.goto_loop = goto_loop;
	}
}
