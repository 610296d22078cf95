/*
 * Reads and writes the system clipboard. Modes 0 and 1 use GUIUtility.systemCopyBuffer, looked up
 * by reflection once and cached. Any other mode goes through a temporary TextEditor's paste or
 * copy.
 */
using UnityEngine;
using System.Reflection;

namespace Beldero.Utils {
public static class Clipboard {
	static PropertyInfo	systemCopyBufferProperty = null;

	public static string Get(int mode=0) {
		if (mode == 0)
			mode = 1;
		if (mode == 1) {
			if (systemCopyBufferProperty == null)
				InitCopyBufferProperty();
			return systemCopyBufferProperty.GetValue(null, null) as string;
		}

		TextEditor t = new TextEditor();
		t.Paste();
		return t.text;
	}
	public static void	Set(string data, bool even_empty=true, int mode=0) {
		// With even_empty false, null or empty data leaves the clipboard unchanged.
		if (!even_empty && string.IsNullOrEmpty(data))
			return;
		if (mode == 0)
			mode = 1;
		if (mode == 1) {
			if (systemCopyBufferProperty == null)
				InitCopyBufferProperty();
			systemCopyBufferProperty.SetValue(null, data, null);
		} else {
			TextEditor t = new TextEditor();
			t.text = data;
			t.SelectAll();
			t.Copy();
		}
	}
	private static void	InitCopyBufferProperty() {
		BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
		systemCopyBufferProperty = typeof(GUIUtility).GetProperty("systemCopyBuffer", flags);
	}
}
}
