/*
 * Implements the phase action that moves one support weapon between two infantry units in the same
 * location. Test checks the current selection and stores the weapons and infantry it finds.
 * Command_TransferSW re-runs Test before acting, so the stored lists always match the selection at
 * command time.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

public class TransferSWRule : AbstractPhaseRule {

	/// <summary>
	/// Both lists are rebuilt on each Test that gets past the empty-selection check, and
	/// Command_TransferSW reads them only after a passing Test.
	/// </summary>
	private List<SupportWeapon> transferedSWs;
	private List<Infantry> transferingInfantries;

	public TransferSWRule (Phase phase_) : base (phase_)
	{
		priority = 180;
	}

	public override void IsInitialized() {
		base.IsInitialized ();
	}
		
	public override bool Test_UI(string actor) {
		bool d = Test(actor);
		if (d) {
			vM.Display ("EnableButton", new object[]{"Transfer Support Weapon"});
			this.tooltip = "Transfer SW between the units";
		} else {
			vM.Display ("DisableButton", new object[]{"Transfer Support Weapon"});
		}
		return d;
	}

	public override bool Test (string actor) {
		canDo = base.Test(actor);
		if (canDo) {
			if (ww2t.selection.GetPlayerCounters (actor, actor).Count == 0) {
				this.tooltip = Tooltip.TOOLTIP_TRANSFER_SW_SELECT;
				canDo = false;
			}
		}
		if (canDo) {
			List<PlayerCounter> selectedPlayerCounters = ww2t.selection.GetPlayerCounters(actor, actor);
			transferedSWs = new List<SupportWeapon>();
			transferingInfantries = new List<Infantry>();
			Location transferLocation = null;
			foreach (PlayerCounter playerCounter in selectedPlayerCounters) {
				if (playerCounter.IsOffboard ()) {
					// Leaders may be offboard... OK since we only is infantries and their sws.
					this.tooltip = Tooltip.TOOLTIP_OFFBOARD;
					canDo = false;
					break;
				}
				if (playerCounter.Is (typeof(Infantry))) {
					Infantry infantry = (Infantry)playerCounter;
					if (!infantry.IsInGoodOrder() || infantry.isPinned) {
						this.tooltip = Tooltip.TOOLTIP_TRANSFER_SW_GOOD_ORDER;
						canDo = false;
						break;
					}
					transferingInfantries.Add(infantry);
					// The first infantry fixes the location, and any later infantry elsewhere
					// fails the test.
					if (transferLocation == null) {
						transferLocation = infantry.location;
					} else if (transferLocation != infantry.location) {
					this.tooltip = Tooltip.TOOLTIP_TRANSFER_SW_SAME_LOCATION;
						canDo = false;
						break;
					}
					// A weapon is queued only if it is carried by a selected infantry and is
					// itself selected; a selected weapon held by an unselected unit is ignored.
					foreach (SupportWeapon sw in infantry.supportWeapons) {
						// Set SW to transfer
						if (selectedPlayerCounters.Contains(sw)) {
							transferedSWs.Add(sw);
						}
					}
				}
			}
			if (canDo) {
				// Exactly two infantry and one weapon must remain. For example, selecting two
				// squads plus both of their weapons gives two weapons and fails.
				if (transferingInfantries.Count != 2 || transferedSWs.Count != 1) {
					this.tooltip = Tooltip.TOOLTIP_TRANSFER_SW_TWO_UNITS;
					canDo = false;
				}
			}
		}
		return canDo;
	}

	public bool Command_TransferSW(string actor) {
		bool d = Test(actor);
		if (d) {
			// Since only one weapon can pass Test, the receiver is whichever of the two infantry
			// does not already carry it.
			foreach (SupportWeapon sw in transferedSWs) {
				foreach (Infantry infantry in transferingInfantries) {
					if (!infantry.supportWeapons.Contains (sw)) {
						// The first infantry without sw, takes this sw with it
						sw.TransferFromInfantryToInfantry (infantry);
						break;
					}
				}
			}
			vM.Log ("SW has been transfered");
			phase.Test_UI (ww2t.guiActor);
		} else {
			Log ();
		}
		return d;
	}
		
	public bool Command_AskCanTransferSW(string actor, string item) {
		ShowTooltip (actor, item);
		return true;
	}
}
