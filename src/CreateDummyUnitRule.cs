/*
 * A phase rule that spends one concealment point of a selected setup area to place a hidden Dummy
 * counter in the single selected location. Test stores the location and area it checks, and the
 * command reuses them after running Test again.
 */
using UnityEngine;

public class CreateDummyUnitRule : AbstractPhaseRule {

	private WW2TSetupUnitsEvent setupUnitsEvent;
	public static string CREATE_DUMMY   = "CreateDummyUnit";
	private Location location;
	private SetupArea setupArea;

	public CreateDummyUnitRule(Phase phase_, WW2TEvent ww2tEvent_) : base(phase_) {
		priority = 160;
		this.setupUnitsEvent = (WW2TSetupUnitsEvent)(ww2tEvent_);
	}

	public override bool Test_UI(string actor) {
		bool canDo = Test(actor);
		if (canDo) {
			vM.Display("EnableButton", new object[] { "Create Dummy Unit"});
			tooltip = "Create Dummy Unit for 1 Concealment Point";
		} else {
			vM.Display("DisableButton", new object[] { "Create Dummy Unit"});
		}
		return canDo;
	}

	public override bool Test(string actor)	{
		canDo = base.Test(actor);	
		if (canDo) {
			// Exactly one location must be selected; zero or several both fail.
			if (ww2t.selection.GetLocations(actor).Count != 1) {
				tooltip = Tooltip.TOOLTIP_SETUP_DUMMY_LOCATION;
				canDo = false;
			}
		}
		if (canDo) {
			this.location = ww2t.selection.GetLocations(actor)[0];
			if (ww2t.selection.GetSetupArea(actor) == null) {
				tooltip = Tooltip.TOOLTIP_SETUP_DUMMY_AREA;
				canDo = false;
			}
		}
		if (canDo)	{
			this.setupArea = ww2t.selection.GetSetupArea(actor);
			// With 2 points, for example, a dummy can be made and 1 point is left. At 0 points the
			// rule fails.
			if (this.setupArea.concealmentPoints == 0) {
				tooltip = Tooltip.TOOLTIP_SETUP_CONCEAL_POINTS;
				canDo = false;
			}
		}
		return canDo;
	}

	public override bool IsAnyEventBlocking() {
		if (ww2t.scenarioPlayer.GetBlockingEvent() == setupUnitsEvent) {
			return false;
		}
		return true;
	}

	public bool Command_CreateDummyUnit(string actor) {
		bool canDo = Test(actor);
		if (canDo) {
			// The dummy's setup condition ties it to the chosen area by id, with both other values
			// zero.
			SetupCondition setupCondition = new SetupCondition(0, 0, setupArea.id);
			Dummy dummy = new Dummy(ww2t.scenario.GetNationalityBySide(actor), actor, location.id, setupCondition);
			dummy.Hide();
			ww2t.scenario.AddCounter(dummy);
			dummy.ResetMovement();
			setupArea.concealmentPoints--;
			setupArea.Refresh();
			// The phase test is re-run for the GUI player so the buttons reflect the spent point.
			if (actor == ww2t.guiActor) {
				phase.Test_UI(ww2t.guiActor);
			} 
		} else {
			Log();
		}
		return canDo;
	}

	public bool Command_AskCanCreateDummyUnit(string actor, string item) {
		ShowTooltip(actor, item);
		return true;
	}

}
