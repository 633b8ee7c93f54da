/*
 * Models a single-man leader that carries a leadership modifier, created from a capability or from
 * explicit values; the explicit form sets broken morale equal to morale. Elimination and breaking
 * queue a non-blocking event, except during the close combat and rout phases. A broken leader that
 * breaks again is eliminated, and casualty reduction either eliminates the leader (from a casualty
 * MC) or wounds it.
 */
using UnityEngine;

public class Leader : SMC {
    public string name;
    public int leadershipDRM;

    public Leader()
        : base() {
    }

    public Leader(string nationality_, string owner_, SMCCapability cap, int locationID_)
        : base() {
        setupCondition = SetupCondition.DEFAULT();
        nationality = nationality_;
        owner = owner_;
        morale = cap.morale;
        brokenMorale = cap.brokenMorale;
        leadershipDRM = cap.leadershipDRM;
        canSelfRally = true;
        locationID = locationID_;
    }

    public Leader(string nationality_, string owner_, int morale_, int leadershipDRM_, int locationID_, SetupCondition setupCondition_)
        : base() {
        setupCondition = setupCondition_;
        nationality = nationality_;
        owner = owner_;
        morale = morale_;
        brokenMorale = morale;
        leadershipDRM = leadershipDRM_;
        canSelfRally = true;
        locationID = locationID_;
    }

    public override void IsInitialized() {
        base.IsInitialized();
    }

    public override void KillInAction() {
        if (ww2t.scenario.phaseName != Scenario.PHASE_NAME_CLOSE_COMBAT && ww2t.scenario.phaseName != Scenario.PHASE_NAME_ROUT) {
            ww2t.scenario.QueueEvent(new WW2TLLMCEvent(WW2TEvent.NON_BLOCKING, string.Empty, this));
        }       
        base.KillInAction();
    }

	public override Infantry CasualtyReduction(bool fromCasualtyMC = false) {
		// A failed casualty MC skips the wound roll and eliminates the leader; otherwise Wound
		// decides whether it survives.
		if (fromCasualtyMC) {
			vM.Log("Leader failed in Casualty MC, elminated instead # " + id);
			KillInAction();
			return null;
		}
		return Wound();
	}

    public int GetLeadershipDRM() {
        // The wound check runs before the pin check, so a wounded leader keeps a worsened modifier
        // even when pinned; for example, -2 becomes -1. An unwounded pinned leader gives 0.
        if (isWounded) {
            return leadershipDRM + 1;
        }
        if (isPinned) {
            return 0;
        }
        return leadershipDRM;
    }

    public override void Break() {
        if (isBroken) {
            vM.Log("Broken leader breaks again, eliminated instead # " + id);
            KillInAction();
        }
        else {
            if (ww2t.scenario.phaseName != Scenario.PHASE_NAME_CLOSE_COMBAT && ww2t.scenario.phaseName != Scenario.PHASE_NAME_ROUT) {
                ww2t.scenario.QueueEvent(new WW2TLLTCEvent(WW2TEvent.NON_BLOCKING, string.Empty, this));
            }
            base.Break();
        }
    }
}
