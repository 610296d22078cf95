/*
 * Selects transforms below this object by layer, tag and name tests. CanPass judges one object,
 * and WalkFiltered (through a callback) and FilteredChildren (as a lazy sequence) visit the direct
 * children, going deeper only when FilterChildren is set.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Beldero.Utils;
using UnityEngine;

public class GameObjectGroup : MonoBehaviour
{
	public bool FilterChildren;
	public bool FilterInverse;
	public bool FilterRegex;
	public bool FilterPath;
	public string FilterName = string.Empty;
	public string FilterTag = string.Empty;
	public LayerMask FilterLayers = -1;

	public bool CanPass(GameObject gObj)
	{
		// Layer test on the mask bit: layer 3 checks bit value 8. The default of -1 has every bit
		// set, so any layer passes.
		if ((FilterLayers.value & (1 << gObj.layer)) == 0) {
			// Any failed test returns FilterInverse and passing all returns its negation, so the
			// inverse flag swaps accept and reject.
			return FilterInverse;
		}
		if (!string.IsNullOrEmpty(FilterTag) && gObj.tag != FilterTag) {
			return FilterInverse;
		}
		if (!string.IsNullOrEmpty(FilterName)) {
			var text = FilterPath ? ObjectUtils.HierarchyPath(gObj.transform) : gObj.name;
			// Regex matches the name or path, a path filter without regex needs only a substring,
			// and otherwise the name must be equal.
			if (FilterRegex) {
				if (!Regex.IsMatch(text, FilterName)) {
					return FilterInverse;
				}
			} else if (FilterPath) {
				if (!text.Contains(FilterName)) {
					return FilterInverse;
				}
			} else if (text != FilterName) {
				return FilterInverse;
			}
		}
		return !FilterInverse;
	}

	public void WalkFiltered(Action<Transform> action, Transform tfm = null)
	{
		if (tfm == null) {
			tfm = this.transform;
		}
		for (int n = tfm.childCount, i = 0; i < n; i++) {
			var child = tfm.GetChild(i);
			if (CanPass(child.gameObject)) {
				action(child);
			}
			// Descent does not depend on whether the child passed, so descendants of rejected
			// children are still tested.
			if (FilterChildren) {
				WalkFiltered(action, child);
			}
		}
	}

	public IEnumerable<Transform> FilteredChildren(Transform tfm = null)
	{
		if (tfm == null) {
			tfm = this.transform;
		}
		int n = tfm.childCount;
		for (int i = 0; i < n; i++) {
			var child = tfm.GetChild(i);
			if (CanPass(child.gameObject)) {
				yield return child;
			}
			if (!FilterChildren) {
				continue;
			}
			foreach (var subchild in FilteredChildren(child)) {
				yield return subchild;
			}
		}
	}
}
