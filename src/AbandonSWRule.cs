/*
 * Decides whether the acting side may drop the selected support weapons carried by the infantry
 * named in the abandon event, and carries out the drop. Test runs the shared phase checks,
 * collects each selected weapon into sws and sums their PP. It refuses if a weapon is not carried
 * or is carried by other infantry, if none are selected, or if that infantry's malus exceeds the
 * sum. Command_AbandonSW reruns Test, drops every weapon in sws and shows one event at the first
 * weapon's location.
 */
using System;
using System.Collections.Generic;

public class AbandonSWRule : AbstractPhaseRule {

	private WW2TAbandonSWEvent abandonSWEvent;
	
	/// <summary>
	/// Rebuilt by every Test and read by Command_AbandonSW, so the command must call Test first.
	/// </summary>
	private List<SupportWeapon> sws;
	
	public AbandonSWRule (Phase phase_, WW2TEvent ww2tEvent_) : base (phase_) {
		priority = 160;
		abandonSWEvent = (WW2TAbandonSWEvent)ww2tEvent_;
	}
	
	public override bool Test_UI (string actor) {
		bool canDo = Test (actor);
		if (canDo) {
			vM.Display ("EnableButton", "Abandon Support Weapon");
			tooltip = "Abandon SW";
		} else {
			vM.Display ("DisableButton", "Abandon Support Weapon");
		}
		return canDo;
	}
	
	public override bool Test (string actor) {
		canDo = base.Test (actor);
		
		float ppNeeded = 0;
		if (canDo) {
			sws = new List<SupportWeapon> ();
			foreach (SupportWeapon supportWeapon in ww2t.selection.GetSupportWeapons (actor, actor)) {
				if (!supportWeapon.isPossessed || supportWeapon.isPossessedByInfantry != abandonSWEvent.infantry) {
					tooltip = Tooltip.TOOLTIP_ABANDON_SW_SELECT;
					canDo = false;
					break;
				}
				sws.Add (supportWeapon);
				ppNeeded += supportWeapon.GetPP ();	
			}
			if (sws.Count == 0) {
				tooltip = Tooltip.TOOLTIP_ABANDON_SW_SELECT;
				canDo = false;
			}
		}
		// Only a strictly larger malus refuses: weapons with PP 2 and 3 give ppNeeded 5, so a
		// malus of 6 fails and a malus of 5 passes.
		if (canDo && abandonSWEvent.infantry.GetPPMFMalus () > ppNeeded) {
			tooltip = Tooltip.TOOLTIP_ABANDON_SW_PP;
			canDo = false;
		}
		return canDo;
	}
	
	/// <summary>
	/// The reverse of the base check: the rule is blocked unless the scenario's blocking event is
	/// exactly this rule's event.
	/// </summary>
	public override bool IsAnyEventBlocking () {
		if (ww2t.scenarioPlayer.GetBlockingEvent () == abandonSWEvent) {
			return false;
		}
		return true;
	}
	
	// COMMANDS
	public bool Command_AbandonSW (String actor) {
		bool canDo = Test (actor);
		if (canDo) {
			ViewEvent viewEvent = new ViewEvent (sws [0].location);
			viewEvent.AddLine ();
			viewEvent.AddValue ("SW(s) abandoned in Loc#" + sws [0].location.id);
			viewEvent.AddValue (ww2t.scenario.GetNationalityBySide (actor), UnityEngine.Color.blue);
			viewEvent.AddLine ();
			foreach (SupportWeapon supportWeapon in sws) {
				supportWeapon.DropFromInfantry ();
				viewEvent.AddValue ("# " + supportWeapon.id + " ");
			}
			ww2t.game.vM.Display ("ShowEvent", viewEvent);
			
			abandonSWEvent.Free ();
		} else {
			Log ();
		}
		return canDo;
	}

	public bool Command_AskCanAbandonSW (String actor, String item) {
		ShowTooltip (actor, item);
		return true;
	}

}
