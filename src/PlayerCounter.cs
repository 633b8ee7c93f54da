/*
 * A counter owned by a player that carries a nationality, an owner and a setup condition. After
 * initialization it links that condition to its SetupArea counter. It keeps separate selection
 * flags for attacker and defender and passes each change on to the view manager.
 */
using System.Xml.Serialization;
using UnityEngine;


[XmlInclude(typeof(SupportWeapon))]
[XmlInclude(typeof(Unit))]
[XmlInclude(typeof(Sniper))]
public class PlayerCounter : Counter {
	public string nationality;
	public string owner;
	public SetupCondition setupCondition;
	/// <summary>
	/// Selection state is runtime-only and is not written to XML.
	/// </summary>
	[XmlIgnore] public bool isSelectedByAttacker;
	[XmlIgnore] public bool isSelectedByDefender;
	
	
	public PlayerCounter() {
		
	}
	
	
	public override void IsInitialized() {
		base.IsInitialized();
		// Snipers skip this step. For other counters, the looked-up ID is cast to SetupArea, so it
		// must name a SetupArea counter.
		if (!Is(typeof(Sniper))) {
			setupCondition.setupArea = (SetupArea)ww2t.GetCounterByID(setupCondition.setupAreaID);
		}
	}
	
	
	/// <summary>
	/// Any actor other than the scenario defender is treated as the attacker.
	/// </summary>
	public void Select(string actor) {
		if (actor == ww2t.scenario.defender) {
			isSelectedByDefender = true;
		}
		else {
			isSelectedByAttacker = true;
		}
		vM.Display("SelectCounter", new object[] { this, actor });
	}


	public void Deselect(string actor) {
		if (actor == ww2t.scenario.defender) {
			isSelectedByDefender = false;
		}
		else {
			isSelectedByAttacker = false;
		}
		vM.Display("DeselectCounter", new object[] { this, actor });
	}
	
	
	public override Vector2 GetPositionInHex() {
		Vector2 position = POSITION_IN_HEX[typeof(PlayerCounter).ToString()];
		float xDirection = 1f;
		// Attacker counters mirror the per-type offset horizontally. An offset of (x, y) lands at
		// (xCenter - x, yCenter + y); other owners land at (xCenter + x, yCenter + y).
		if (owner == Scenario.SCENARIO_ATTACKER) {
			xDirection = -1f;
		}
		return new Vector2(hex.xCenter + position.x * xDirection, hex.yCenter + position.y);
	}
	
	
	public bool IsOffboard() {
		return location.terrain.Is(typeof(Offboard));
	}
	
	
	public bool IsOnboard() {
		return !location.terrain.Is(typeof(Offboard));
	}
	
	
	/// <summary>
	/// True from setupCondition.turn onward, but only for counters owned by the scenario's current
	/// attacker; the phase is not checked.
	/// </summary>
	public bool IsSetupTurn() {
		return (ww2t.scenario.turn >= setupCondition.turn) && (owner == ww2t.scenario.attacker);
	}
}
