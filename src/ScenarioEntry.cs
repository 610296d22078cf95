/*
 * Tree node holding a string, an optional Unity object and a lazily created list of subentries.
 * The index-based methods edit that list in place, and ToText flattens the tree into tab-separated
 * lines, indented by depth.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ScenarioEntry
{
	public string val_data = string.Empty;
	public Object obj_data;

	public bool show_subentries = false;
	public List<ScenarioEntry> subentries;

	public ScenarioEntry(string val_data = "")
	{
		this.val_data = val_data;
	}

	public ScenarioEntry(Object obj_data)
	{
		this.obj_data = obj_data;
	}

	/// <summary>
	/// Deep copy: subentries are cloned recursively, obj_data is shared by reference, and
	/// show_subentries is not copied.
	/// </summary>
	public ScenarioEntry(ScenarioEntry template)
	{
		this.val_data = template.val_data;
		this.obj_data = template.obj_data;
		if (template.subentries != null) {
			this.subentries = new List<ScenarioEntry>();
			for (int i = 0; i < template.subentries.Count; i++) {
				this.subentries.Add(new ScenarioEntry(template.subentries[i]));
			}
		}
	}

	public int subentries_count { get { return subentries != null ? subentries.Count : 0; } }

	public void Add(string val_data)
	{
		if (subentries == null) {
			subentries = new List<ScenarioEntry>();
		}
		subentries.Add(new ScenarioEntry(val_data));
	}

	public void Add(Object obj_data)
	{
		if (subentries == null) {
			subentries = new List<ScenarioEntry>();
		}
		subentries.Add(new ScenarioEntry(obj_data));
	}

	public void Duplicate(int i)
	{
		if (subentries == null) {
			subentries = new List<ScenarioEntry>();
		}
		var ent = subentries[i];
		// The clone goes right after its source, at i+1.
		subentries.Insert(i + 1, new ScenarioEntry(ent));
	}

	public void Remove(int i)
	{
		if (subentries == null) {
			return;
		}
		subentries.RemoveAt(i);
	}

	public void MoveUp(int i)
	{
		if (subentries == null) {
			return;
		}
		// Moves past either end are ignored. With Count 3, MoveDown(2) returns because 2 > 1.
		if (i < 1) {
			return;
		}
		var ent = subentries[i];
		subentries.RemoveAt(i);
		subentries.Insert(i - 1, ent);
	}

	public void MoveDown(int i)
	{
		if (subentries == null) {
			return;
		}
		if (i > subentries.Count - 2) {
			return;
		}
		var ent = subentries[i];
		subentries.RemoveAt(i);
		subentries.Insert(i + 1, ent);

	}

	public string ToText(bool ignore_level_0 = false)
	{
		var lines = new List<string>();

		ToText(lines, string.Empty, ignore_level_0);

		var delim = System.Environment.NewLine;
		return string.Join(delim, lines.ToArray());
	}

	/// <summary>
	/// Each line holds three object columns, a tab, one tab per depth level, then the value. With
	/// ignore_level_0 the root's line is skipped and its children start unindented.
	/// </summary>
	void ToText(List<string> lines, string indentation, bool ignore_level_0)
	{
		if (!ignore_level_0) {
			lines.Add(ObjDataToText() + "\t" + indentation + TableProcssorEscape(val_data));
			indentation += "\t";
		}
		for (int i = 0; i < subentries_count; i++) {
			subentries[i].ToText(lines, indentation, false);
		}
	}
	string ObjDataToText()
	{
		if (obj_data == null) {
			// Two tabs make three empty object columns, keeping rows aligned.
			return "\t\t";
		}

		var t = obj_data.GetType().Name;
		var hash = string.Empty;
		var name = obj_data.name;
		var path = string.Empty;

		GameObject gobj = obj_data as GameObject;
		if (gobj != null) {
			path = Beldero.Utils.FileUtils.StripFilename(Beldero.Utils.ObjectUtils.HierarchyPath(gobj.transform), false);
			// Only GameObjects get a hierarchy path and a "#" plus hash code after the type name.
			hash = "#" + obj_data.GetHashCode();
		}

		if (string.IsNullOrEmpty(path) && path == null) {
			path = string.Empty;
		}

		var t_1 = TableProcssorEscape(t + hash);
		var path_1 = TableProcssorEscape(path);
		var name_1 = TableProcssorEscape(name);

		return t_1 + "\t" + path_1 + "\t" + name_1;
	}
	/// <summary>
	/// Text containing a quote, CR, LF or tab is wrapped in quotes with inner quotes doubled, so
	/// a"b becomes "a""b".
	/// </summary>
	string TableProcssorEscape(string text)
	{
		if (text.Contains("\"") || text.Contains("\r") || text.Contains("\n") || text.Contains("\t")) {
			text = "\"" + text.Replace("\"", "\"\"") + "\"";
		}
		return text;
	}
}
