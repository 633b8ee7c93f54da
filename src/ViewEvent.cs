/*
 * Collects display content as lines of colored text values plus a list of locations; callers open
 * a line with AddLine, then append values to it by index or to the newest line.
 */
using UnityEngine;
using System.Collections.Generic;

public class ViewEvent {
	public Transform eventTransform;
	public List<List<DisplayEventValue> > entries;
	public List<Location> locations;

	public ViewEvent() {
		entries = new List<List<DisplayEventValue>>();
		locations = new List<Location>();
	}

	public ViewEvent(Location l) {
		entries = new List<List<DisplayEventValue>>();
		locations = new List<Location>();
		AddLocation(l);
	}

	public int AddLine() {
		entries.Add(new List<DisplayEventValue>());
		return entries.Count-1;
	}

	public void AddValue(int lineIx, string value, Color color) {
		entries[lineIx].Add(new DisplayEventValue(value, color));
	}

	/// <summary>
	/// Appends to the last line, so AddLine must run first; with no lines the index is -1 and this
	/// throws.
	/// </summary>
	public void AddValue(string value, Color color) {
		entries[entries.Count-1].Add(new DisplayEventValue(value, color));
	}

	public void AddValue(string value) {
		entries[entries.Count-1].Add(new DisplayEventValue(value, Color.black));
	}

	public void AddLocation(Location l) {
		locations.Add(l);
	}
}
