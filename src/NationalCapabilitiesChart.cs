using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;


// The counters' values by nationality (charts/NationalCapabilitiesChart). A squad and its half squad share
// nationality, clazz and variant, since casualty reduction, deployment and recombination look each other up.
// A look-up the chart lacks is logged and gives null.
public class NationalCapabilitiesChart : AbstractFact {
	public List<MMCCapability> mmcCapabilities;
	public List<SMCCapability> smcCapabilities;
	public List<SWCapability> swCapabilities;
	
	
	public static string NAME = "NationalCapabilitiesChart";
	
	
	public MMCCapability GetMMCCapability(string nationality, string clazz, string type, string variant) {
		foreach (MMCCapability cap in mmcCapabilities) {
			if (cap.nationality == nationality && cap.clazz == clazz && cap.type == type && cap.variant == variant) {
				return cap;
			}
		}
		vM.Log("No " + nationality + " " + type + " of class " + clazz + ", variant " + variant + " in the " + NAME, Game.LOG_TYPE_ERROR);
		return null;
	}
	
	
	public SMCCapability GetSMCCapability(string nationality, string type, string morale, string leadershipDRM) {
		int moraleValue = int.Parse(morale);
		int leadershipDRMValue = int.Parse(leadershipDRM);
		foreach (SMCCapability cap in smcCapabilities) {
			if (cap.nationality == nationality && cap.type == type && cap.morale == moraleValue && cap.leadershipDRM == leadershipDRMValue) {
				return cap;
			}
		}
		vM.Log("No " + nationality + " " + type + " " + morale + "/" + leadershipDRM + " in the " + NAME, Game.LOG_TYPE_ERROR);
		return null;
	}
	
	
	public SWCapability GetSWCapability(string nationality, string type, string variant) {
		foreach (SWCapability cap in swCapabilities) {
			if (cap.nationality == nationality && cap.type == type && cap.variant == variant) {
				return cap;
			}
		}
		vM.Log("No " + nationality + " " + type + ", variant " + variant + " in the " + NAME, Game.LOG_TYPE_ERROR);
		return null;
	}
	
	
	public static NationalCapabilitiesChart LoadChart(ViewManager vM) {
		vM.Log("Loading NationalCapabilitiesChart...");
		string text;
		using (StreamReader sr = new StreamReader(Game.CONFIG[Game.CONFIG_DIR_CHARTS] + NationalCapabilitiesChart.NAME)) {
			text = sr.ReadToEnd();
		}
		NationalCapabilitiesChart chart = (NationalCapabilitiesChart)Game.DeserializeObject(text, new XmlSerializer(typeof(NationalCapabilitiesChart)));
		vM.Log("NationalCapabilitiesChart loaded");
		return chart;
	}
}


// A squad or half squad (type "Squad" or "HalfSquad"); variant names the squad family, e.g. "467".
public class MMCCapability {
	public string nationality;
	public string clazz;
	public string type;
	public string variant;
	public float fp;
	public float range;
	public int morale;
	public int brokenMorale;
	public bool assaultFire;
	public bool sprayingFire;
	public float elr;
	public int smokePlacementExponent;
	public int bpv;
	public int sorting;
}


// A single man counter (type "Leader").
public class SMCCapability {
	public string nationality;
	public string type;
	public int morale;
	public int brokenMorale;
	public int leadershipDRM;
}


// A support weapon (type is its class name, e.g. "LightMachineGun").
public class SWCapability {
	public string nationality;
	public string type;
	public string variant;
	public float fp;
	public float range;
	public float pp;
	public int rateOfFire;
	public int breakdownNumber;
	public int repairNumber;
	public int removalNumber;
	public int sorting;
}
