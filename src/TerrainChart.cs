/*
 * A terrain effects table that is read from and written to an XML file in the charts directory.
 * IsInitialized indexes the entries by name. Every lookup uses a terrain's runtime type name as
 * the key, so each terrain class needs an entry whose name matches. GetMF works out infantry
 * movement cost between two locations, with special cases for buildings and smoke grenades, and
 * GetFFMO gives a modifier for open ground and road.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;


public class TerrainChart : AbstractFact {
	public List<TerrainChartEntry> entries; 
	/// <summary>
	/// Built only by SetEntriesByName; lookups made before it runs fail on null.
	/// </summary>
	private Dictionary<string, TerrainChartEntry> entriesByName;
	
	
	public static string NAME = "TerrainChart";
	
	
	public override void IsInitialized() {
		SetEntriesByName();
		vM.Log("TerrainChart created");
	}


	public void UnloadChart() {
		vM.Log("TerrainChart unloaded");
	}


	public void SetEntriesByName() {
		entriesByName = new Dictionary<string, TerrainChartEntry>();
		foreach (TerrainChartEntry entry in entries) {
			// Two entries with the same name make Add throw.
			entriesByName.Add(entry.name, entry);
		}
	}
	
	
	/// <summary>
	/// Returns the cost of entering "to" from "from". Any terrain type without an entry throws
	/// KeyNotFoundException.
	/// </summary>
	public float GetMF(Location from, Location to) {
		float mf = 0;
		if (to.terrain.Is(typeof(Building))) {
			// For buildings, a move through a stairwell costs 1. A move where from has the same
			// terrain as a factory building uses the FactoryBuilding rate. Every other building
			// move uses the StoneBuilding rate.
			if (to.GetStairwellDownLocation() == from || to.GetStairwellUpLocation() == from) {
				mf = 1;
			}
			else if (to.terrain.Is(typeof(FactoryBuilding)) && from.terrain == to.terrain) {
				mf = entriesByName[typeof(FactoryBuilding).ToString()].mfInfantry;
			}
			else {
				mf = entriesByName[typeof(StoneBuilding).ToString()].mfInfantry;
			}
		}
		else {
			mf = entriesByName[to.terrain.GetType().ToString()].mfInfantry;
		}
		// Adds 1 only for a real move into a location that has another hindrance and a smoke
		// grenade; an entry cost of 1 then becomes 2.
		if (from != to && to.HasOtherHindrance() && to.GetSmokeGrenade() != null) {
			mf += 1;
		}
		return mf;
	}
	
	
	public float GetTEM(Location l) {
		return entriesByName[l.terrain.GetType().ToString()].tem;
	}
	
	
	public float GetTEM(string terrainType) {
		return entriesByName[terrainType].tem;
	}
	
	
	public float GetObstacleHeight(Terrain2D terrain) {
		return entriesByName[terrain.GetType().ToString()].obstacleLevel;
	}
	
	
	public float GetObstacleHeight(string terrainType) {
		return entriesByName[terrainType].obstacleLevel;
	}
	
	
	public bool IsHindrance(Location location) {
		return entriesByName[location.terrain.GetType().ToString()].isHindrance;
	}
	
	
	public bool IsHindrance(Terrain2D terrain) {
		return entriesByName[terrain.GetType().ToString()].isHindrance;
	}
	
	
	public bool IsConcealment(Location location) {
		return entriesByName[location.terrain.GetType().ToString()].isConcealment;
	}


	/// <summary>
	/// Returns -1 for open ground or road without a smoke grenade, and 0 everywhere else.
	/// </summary>
	public float GetFFMO(Location location) {
		float ffmo = 0;
		if (location.terrain.Is(typeof(OpenGround)) || (location.terrain.Is(typeof(Road)))) {
			if (location.GetSmokeGrenade() == null) {
				ffmo = -1;
			}
		}
		return ffmo;
	}
	
	
	public static void SaveChart(TerrainChart terrainChart, ViewManager vM) {
		vM.Log("Saving TerrainChart...");
		string s = Game.SerializeObject(terrainChart, new XmlSerializer(typeof(TerrainChart)));
		// The path is the charts directory plus NAME, and any existing file is overwritten.
		using (StreamWriter sw = new StreamWriter(Game.CONFIG[Game.CONFIG_DIR_CHARTS] + TerrainChart.NAME)) {
			sw.Write(s);
		}
		vM.Log("TerrainChart saved");
	}
	
	
	public static TerrainChart LoadChart(ViewManager vM) {
		vM.Log("Loading TerrainChart...");
		string text;
		using (StreamReader sr = new StreamReader(Game.CONFIG[Game.CONFIG_DIR_CHARTS] + TerrainChart.NAME)) {
			text = sr.ReadToEnd();
		}
		// The name index is not built here; IsInitialized or SetEntriesByName must run before any
		// lookup.
		TerrainChart terrainChart = (TerrainChart)Game.DeserializeObject(text, new XmlSerializer(typeof(TerrainChart)));
		vM.Log("TerrainChart loaded");
		return terrainChart;
	}
}


/// <summary>
/// One chart row, matched by name. It has public fields and a parameterless constructor so that
/// XmlSerializer can read and write it.
/// </summary>
public class TerrainChartEntry {
	public string name;
	public float mfInfantry;
	public float mfCavalry;
	public float mfHorseDrawn;
	public float mpMotorcycle;
	public float mpArmoredCar;
	public float mpFullyTracked;
	public float mpHalftrack;
	public float mpTruck;
	public float tem;
	public float obstacleLevel;
	public bool isHindrance;
	public bool isConcealment;
	
	
	public TerrainChartEntry() {
		
	}
	
	
	/// <summary>
	/// isConcealment is not a parameter, so rows built this way have it false.
	/// </summary>
	public TerrainChartEntry(
		string name_,
		float mfInfantry_,
		float mfCavalry_,
		float mfHorseDrawn_,
		float mpMotorcycle_,
		float mpArmoredCar_,
		float mpFullyTracked_,
		float mpHalftrack_,
		float mpTruck_,
		float tem_,
		float obstacleLevel_,
		bool isHindrance_
	) {
		name = name_;
		mfInfantry = mfInfantry_;
		mfCavalry = mfCavalry_;
		mfHorseDrawn = mfHorseDrawn_;
		mpMotorcycle = mpMotorcycle_;
		mpArmoredCar = mpArmoredCar_;
		mpFullyTracked = mpFullyTracked_;
		mpHalftrack = mpHalftrack_;
		mpTruck = mpTruck_;
		tem = tem_;
		obstacleLevel = obstacleLevel_;
		isHindrance = isHindrance_;
	}
}
