/*
 * Decides whether the acting side may drop a support weapon and carries the drop out. Test checks
 * the current selection and records the chosen weapon in droppedSupportWeapon. Test_UI turns that
 * result into enabling or disabling the "Drop Support Weapon" button. Command_DropSW runs Test
 * again before it uses the recorded weapon, so that field is read only right after a Test that
 * returned true. A failed check leaves its reason in tooltip.
 */
using UnityEngine;
using System.Collections.Generic;

public class DropSWRule: AbstractPhaseRule
{
	/// <summary>
	/// Set by Test, and null unless a selected weapon of the single selected infantry unit was
	/// found.
	/// </summary>
	private SupportWeapon droppedSupportWeapon;
	
	// constructor
    public DropSWRule (Phase phase_):base (phase_)
    {
    	priority = 180;
    }

	public override void IsInitialized ()
	{
		base.IsInitialized ();
	}
	
	public override bool Test_UI (string actor)
	{
		bool retVal;
		
		retVal = Test (actor);
		if (retVal) {
			vM.Display("EnableButton", "Drop Support Weapon");
			tooltip = "Drop SW";
		}
		else {
			vM.Display ("DisableButton", "Drop Support Weapon");
		}
		return retVal;
	}

	public override bool Test (string actor)
	{
		// Each check below runs only while canDo is still true, so tooltip keeps the reason from
		// the first check that failed.
		canDo = base.Test (actor);
		// test if current actor
		if (canDo) {
			if (actor != ww2t.scenario.attacker) {
				tooltip = Tooltip.TOOLTIP_DROP_SW_SELECT_ATTACKER_UNIT;
				canDo = false;
			}
		}
		// must have selected at least one counter
		if (canDo) {
			if (ww2t.selection.GetPlayerCounters (actor).Count == 0) {
				tooltip = Tooltip.TOOLTIP_DROP_SW_SELECT_UNIT_IN_POSSESSION_OF_SW;
				canDo = false;
			}
        }
        if (canDo)
        {
            List<PlayerCounter> pcs;
            Infantry inf;

            pcs = ww2t.selection.GetPlayerCounters(actor);
            inf = null;
            droppedSupportWeapon = null;
            // Counters that are not infantry, such as a selected weapon, only go through the
            // offboard check.
            foreach (PlayerCounter pc in pcs)
            {
                // test offboard
                if (pc.IsOffboard()) {
                    tooltip = Tooltip.TOOLTIP_OFFBOARD;
                    canDo = false;
                    break;
                }
                if (canDo)
                {
                    if (pc.Is(typeof(Infantry)))
                    {
                        // A second infantry counter fails the test, so exactly one possessing unit
                        // may be selected.
                        if (inf != null)
                        {
                            tooltip = Tooltip.TOOLTIP_DROP_SW_SELECT_UNIT_IN_POSSESSION_OF_SW;
                            canDo = false;
                            break;
                        }
                        inf = (Infantry)pc;
                        // test not owning a sw
                        if (inf.supportWeapons.Count == 0)
                        {
                            tooltip = Tooltip.TOOLTIP_DROP_SW_SELECT_ONLY_UNITS_IN_POSSESSION_OF_SW;
                            canDo = false;
                            break;
                        }
                        // get dropped SW
                        foreach (SupportWeapon sw in inf.supportWeapons)
                        {
                            // Takes the first of the unit's weapons that is also selected; the
                            // unit keeps its other weapons.
                            if (ww2t.selection.IsPlayerCounterSelected(actor, sw))
                            {
                                droppedSupportWeapon = sw;
                                break;
                            }
                        }
                    }
                }
            }
            // test none sw selected
            if (canDo && droppedSupportWeapon == null)
            {
                tooltip = Tooltip.TOOLTIP_DROP_SW_SELECT_A_SW_AND_ITS_POSSESSING_UNIT;
                canDo = false;
            }
        }
		return canDo;
	}
	
	public bool Command_DropSW (string actor)
	{
		bool retVal;
		ViewEvent ve;
		
		// Running Test again refreshes droppedSupportWeapon from the current selection before it
		// is used.
		retVal = Test (actor);
		if (retVal) {
			// set up ViewEvent
			ve = new ViewEvent (droppedSupportWeapon.location);
			ve.AddLine ();
			ve.AddValue ("Drop SW", Color.black);
			ve.AddValue (ww2t.scenario.GetNationalityBySide (actor), Color.blue);
			ve.AddLine ();
            // The message reads isPossessedByInfantry, so it is built before DropFromInfantry is
            // called.
            ve.AddValue("SW #" + droppedSupportWeapon.id + " is no longer in possession of Infantry #" + droppedSupportWeapon.isPossessedByInfantry.id);
			ww2t.game.vM.Display ("ShowEvent", ve);
			// update SW
            droppedSupportWeapon.DropFromInfantry();
			// re-test UI in phase
			phase.Test_UI (ww2t.guiActor);
		} else {
			Log ();
		}
		return retVal;
	}

	public bool Command_AskCanDropSW (string actor, string item)
	{
		// Only shows the tooltip and returns true whatever Test would return.
		ShowTooltip (actor, item);
		return true;
	}
}
