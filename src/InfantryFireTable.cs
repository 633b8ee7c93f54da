using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;


// The Infantry Fire Table (charts/InfantryFireTable). An attack uses the largest column not above its FP,
// shifted by columnShift (-1 when cowering), and the row of its final DR; a final DR below the first row
// uses the first row, one beyond the last row has no effect. A cell is "-", "PTC", "NMC", "<n>MC" (MC at +n),
// "K/<n>" (casualty reduction, then MC at +n) or "<n>KIA" (n units eliminated).
public class InfantryFireTable : AbstractFact {
	public List<float> columns;
	public List<InfantryFireTableRow> rows;
	
	
	public static string NAME = "InfantryFireTable";
	
	
	public void UnloadChart() {
		vM.Log("InfantryFireTable unloaded");
	}
	
	
	public InfantryFireTableResult GetResult(float fp, float originalDR, float drm, int columnShift) {
		InfantryFireTableResult result = new InfantryFireTableResult();
		int column = GetColumn(fp);
		if (column < 0) {
			return result;
		}
		column = Mathf.Min(column + columnShift, columns.Count - 1);
		if (column < 0) {
			return result;
		}
		result.fpIFT = columns[column];
		int finalDR = (int)originalDR + (int)drm;
		if (finalDR > rows[rows.Count - 1].dr) {
			return result;
		}
		InfantryFireTableRow row = rows[0];
		foreach (InfantryFireTableRow r in rows) {
			if (r.dr == finalDR) {
				row = r;
			}
		}
		ReadCell(row.results[column], result);
		return result;
	}
	
	
	// NMC or worse also makes already broken units DM.
	private static void ReadCell(string cell, InfantryFireTableResult result) {
		if (cell == "PTC") {
			result.result = InfantryFireTableResult.PTC;
		} else if (cell == "NMC") {
			result.result = InfantryFireTableResult.NMC;
		} else if (cell.EndsWith("KIA")) {
			result.result = InfantryFireTableResult.KIA;
			result.number = int.Parse(cell.Substring(0, cell.Length - 3));
		} else if (cell.StartsWith("K/")) {
			result.result = InfantryFireTableResult.CR;
			result.number = int.Parse(cell.Substring(2));
		} else if (cell.EndsWith("MC")) {
			result.result = InfantryFireTableResult.MC;
			result.number = int.Parse(cell.Substring(0, cell.Length - 2));
		} else {
			result.result = InfantryFireTableResult.NONE;
		}
		result.inflictsDMOnAlreadyBrokenUnits = result.result != InfantryFireTableResult.NONE && result.result != InfantryFireTableResult.PTC;
	}
	
	
	// The FP of the largest column not above fp, 0 if fp is below the first column.
	public float GetMaximumFirepowerColumn(float fp) {
		int column = GetColumn(fp);
		return column < 0 ? 0 : columns[column];
	}
	
	
	private int GetColumn(float fp) {
		int column = -1;
		for (int i = 0; i < columns.Count; i++) {
			if (columns[i] <= fp) {
				column = i;
			}
		}
		return column;
	}
	
	
	public static InfantryFireTable LoadChart(ViewManager vM) {
		vM.Log("Loading InfantryFireTable...");
		string text;
		using (StreamReader sr = new StreamReader(Game.CONFIG[Game.CONFIG_DIR_CHARTS] + InfantryFireTable.NAME)) {
			text = sr.ReadToEnd();
		}
		InfantryFireTable infantryFireTable = (InfantryFireTable)Game.DeserializeObject(text, new XmlSerializer(typeof(InfantryFireTable)));
		vM.Log("InfantryFireTable loaded");
		return infantryFireTable;
	}
}


// One final DR of the table: one cell per column.
public class InfantryFireTableRow {
	public int dr;
	public List<string> results;
}


// The outcome of an attack on the table. fpIFT is the column used (after shifts), 0 if none.
public class InfantryFireTableResult {
	public static string NONE = "none";
	public static string KIA = "kia";
	public static string CR = "k";
	public static string MC = "mc";
	public static string NMC = "nmc";
	public static string PTC = "ptc";
	
	public string result = NONE;
	public int number;
	public float fpIFT;
	public bool inflictsDMOnAlreadyBrokenUnits;
}
