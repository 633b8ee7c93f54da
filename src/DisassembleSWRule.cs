using UnityEngine;

public class DisassembleSWRule : AbstractPhaseRule
{
		private SupportWeapon sw;
		private Infantry infantry;
		// event can trigger this rule, eg: as the last SW is discarded in a phase before
		// the set up unit event, SW MUST be disassembled before SU because SU requires the SW list
		private WW2TSetupUnitsEvent setupUnitsEvent;

		// constructor
    public DisassembleSWRule (Phase phase_, WW2TEvent ww2tEvent_):base (phase_)
		{
				priority = 180;
				if (ww2tEvent_ != null) {
						setupUnitsEvent = (WW2TSetupUnitsEvent)ww2tEvent_;
				}
		}

		public override void IsInitialized ()
		{
				base.IsInitialized ();
		}

		public override bool IsAnyEventBlocking ()
		{
				if (setupUnitsEvent != null && ww2t.scenarioPlayer.GetBlockingEvent () == setupUnitsEvent) {
						return false;
				}
				return base.IsAnyEventBlocking ();
		}

		public override bool Test_UI (string actor)
		{
				bool retVal;

				retVal = Test (actor);
				if (retVal) {
						vM.Display ("EnableButton", "Disassemble Support Weapon");
						tooltip = "Disassemble Support Weapon";
				} else {
						vM.Display ("DisableButton", "Disassemble Support Weapon");
				}
				return retVal;
		}

		public override bool Test (string actor)
		{
				canDo = base.Test (actor);
				if (canDo) {
						sw = null;
						infantry = null;
            foreach (PlayerCounter pc in ww2t.selection.GetPlayerCounters (actor, actor)) {
								if (pc.Is (typeof(Infantry))) {
										if (infantry != null) {
												tooltip = Tooltip.TOOLTIP_DISASSEMBLE_SW_SELECT;
												canDo = false;
												break;
										}
										infantry = (Infantry)pc;
										if (!infantry.IsInGoodOrder ()) {
												tooltip = Tooltip.TOOLTIP_DISASSEMBLE_SW_GOOD_ORDER;
												canDo = false;
												break;
										}
								} else if (pc.Is (typeof(SupportWeapon))) {
										if (sw != null) {
												tooltip = Tooltip.TOOLTIP_DISASSEMBLE_SW_SELECT;
												canDo = false;
												break;
										}
										sw = (SupportWeapon)pc;
										if (!(sw.Is (typeof(MediumMachineGun)) || sw.Is (typeof(HeavyMachineGun)))) {
												tooltip = Tooltip.TOOLTIP_DISASSEMBLE_SW_TYPE;
												canDo = false;
												break;
										}
										if (sw.nationality == Scenario.NATIONALITY_RUSSIAN) {
												tooltip = Tooltip.TOOLTIP_DISASSEMBLE_SW_NATIONALITY;
												canDo = false;
												break;
										}
										if (sw.isDismantled) {
												tooltip = Tooltip.TOOLTIP_DISASSEMBLE_ALREADY;
												canDo = false;
												break;
										}
								}
						}
				}
				if (canDo) {
						// check one infantry and one sw selected
						if (infantry == null || sw == null) {
								tooltip = Tooltip.TOOLTIP_DISASSEMBLE_SW_SELECT;
								canDo = false;
						}
				}
				if (canDo) {
						// check the infantry possesses the sw
						if (!infantry.supportWeapons.Contains (sw)) {
								tooltip = Tooltip.TOOLTIP_DISASSEMBLE_POSESSION;
								canDo = false;
						}
				}
				if (canDo) {
						// test prep fire turn
						if (ww2t.scenario.phaseName == Scenario.PHASE_NAME_PREP_FIRE || ww2t.scenario.phaseName == Scenario.PHASE_NAME_DEFENSIVE_FIRE) {
								int qty;
								qty = infantry.supportWeaponsUsed.Count;
								// allow only half SW used per prep fire
								if (infantry.Is (typeof(SMC)) && qty == 1
								    || infantry.Is (typeof(HalfSquad)) && qty == 1
								    || infantry.Is (typeof(Squad)) && qty == 2) {
										tooltip = Tooltip.TOOLTIP_DISASSEMBLE_USAGE_COUNT;
										canDo = false;
								}
								// not Offboard
								if (canDo) {
										if (infantry.IsOffboard ()) {
												tooltip = Tooltip.TOOLTIP_OFFBOARD;
												canDo = false;
										}
								}
						}
				}
				return canDo;
		}

		public bool Command_DisassembleSW (string actor)
		{
				bool retVal;

				retVal = Test (actor);
				if (retVal) {
						// remove
						infantry.RemoveSupportWeapon (sw);
						// disassemble SW
						sw.isDismantled = true;
						// reinsert in the middle of the list
						infantry.AddSupportWeapon (sw);
						// recompute Combat factor
						sw.Refresh ();
						// mark in use, in case of prep fire
						if (ww2t.scenario.phaseName == Scenario.PHASE_NAME_PREP_FIRE || ww2t.scenario.phaseName == Scenario.PHASE_NAME_DEFENSIVE_FIRE) {
								infantry.UseSupportWeapon (sw);
						}
						// re-test UI in phase
						phase.Test_UI (ww2t.guiActor);
				} else {
						Log ();
				}
				return retVal;
		}

		public bool Command_AskCanDisassembleSW (string actor, string item)
		{
				ShowTooltip (actor, item);
				return true;
		}
}
