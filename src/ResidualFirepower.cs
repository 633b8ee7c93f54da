/*
 * A map counter that records leftover firepower in a location. It registers with its location on
 * initialization and unregisters before base removal. Calculate turns a firepower value into a
 * fire-table column for half of it. Resolve attacks the last moving stack in the counter's hex
 * with the stored firepower, applies the table result to that stack's units, and shows a summary
 * event.
 */
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;


public class ResidualFirepower : MapCounter {
	public float fp;
	
	
	public ResidualFirepower() {
		
	}
	
	
	/// <summary>
	/// Stores only the ID; location is used in IsInitialized after the base call.
	/// </summary>
	public ResidualFirepower(float fp_, int locationID_) {
		fp = fp_;
		locationID = locationID_;
	}
	
	
	public override void IsInitialized() {
		base.IsInitialized();
		location.AddResidualFirepower(this);
		Refresh();
	}
	
	
	/// <summary>
	/// Halves first, then asks for the maximum column; for example, 8 FP asks the table about 4.
	/// </summary>
	public static float Calculate(WW2T ww2t_, float fp_) {
		return ww2t_.infantryFireTable.GetMaximumFirepowerColumn(fp_/2);
	}
	
	
	public void SetNewFP(float fp_) {
		fp = fp_;
	}
	
	
	public void Resolve() {
		// A moving stack must exist at this hex. The attack uses the stack's last location for its
		// terrain modifiers.
		MovingStack movingStack = ww2t.scenario.GetLastMovingStackAtHex(location.hex);
		Location unitLocation = movingStack.GetLastLocation();
		float firepower = fp;
		DRM drm = new DRM();
		// Modifiers are added as follows: one when the stack did not assault move, FFMO when the
		// location's FFMO is nonzero, the location's TEM, and one FT_VULNERABILITY modifier for
		// each unit.
		if (!movingStack.hasAssaultMoved) {
			drm.SetModifier(DRModifier.FFNAM());
		}
		float ffmo = ww2t.terrainChart.GetFFMO(unitLocation);
		if (ffmo != 0) {
			drm.SetModifier(DRModifier.FFMO());
		}
		drm.SetModifier(
			DRModifier.TEM(
				ww2t.terrainChart.GetTEM(unitLocation)
			)
		);
		foreach (Unit unit in movingStack.GetUnits()) {
			int fieldSFSR = FireAttack.IsFTOperatorAttacked(unit);
			drm.AddModifier(
				DRModifier.FT_VULNERABILITY(
					fieldSFSR
				)
			);
		}
		DiceRoll diceRoll = ww2t.dice.Roll(2);
		int sum = diceRoll.sum;
		// The table receives the raw sum and the DRM separately; finalDR is used only for display.
		// For example, dice (3,4) with DRM -1 show "7 -1 DRM = 6".
		float finalDR = sum + drm.result;
		InfantryFireTableResult firepowerResult = ww2t.infantryFireTable.GetResult(
			firepower,
			sum,
			drm.result,
			0
		);
		// The resolution works on a copied list, and SyncUnits then hands that list back to the
		// stack.
		System.Collections.Generic.List<Unit> units = new System.Collections.Generic.List<Unit>(movingStack.GetUnits());
		FireAttackResolution fireAttackResolution = new FireAttackResolution(ww2t, firepowerResult, units);
		movingStack.SyncUnits(units);
		ViewEvent viewEvent = new ViewEvent();
		viewEvent.AddLocation(unitLocation);
		int line = viewEvent.AddLine();
		viewEvent.AddValue(line, "Residual FP", Color.red);
		viewEvent.AddValue(line, firepowerResult.result.ToUpper() + "/" + firepowerResult.number, Color.blue);
		line = viewEvent.AddLine();
		viewEvent.AddValue(line, firepower + " FP", Color.red);
		viewEvent.AddValue(line, "DR (" + diceRoll.result[0] + "," + diceRoll.result[1] + "), " + sum
			+ (drm.result < 0 ? " -" : " +") + Mathf.Abs(drm.result) + " DRM = ", Color.black);
		viewEvent.AddValue(line, finalDR + "", Color.black);
		line = viewEvent.AddLine();
		viewEvent.AddValue(line, "KIA " + fireAttackResolution.unitsEliminated, Color.red);
		viewEvent.AddValue(line, "CR " + fireAttackResolution.unitsReduced, Color.red);
		viewEvent.AddValue(line, "Broken " + fireAttackResolution.unitsBroken, Color.red);
		viewEvent.AddValue(line, "Pinned " + fireAttackResolution.unitsPinned, Color.red);
		ww2t.game.vM.Display("ShowEvent", new object[] { viewEvent });
	}
	
	
	public override void Remove() {
		// Detaches from the location before the base removal.
		location.RemoveResidualFirepower();
		base.Remove();
	}
}
