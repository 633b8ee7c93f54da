/// <summary>
/// Base test for rules that act within a single phase; each refusal sets tooltip to its reason.
/// Test refuses if the actor has already ended the phase, if the current phase is not this rule's
/// phase, or if one side is active and it isn't the actor. It also refuses when play is on hold for
/// the other player, or when a LAN or WAN game has lost its connection. The blocking-event check
/// runs last whatever the earlier result, so its tooltip overrides the others. ShowTooltip and Log
/// act only while this rule's phase is current.
/// </summary>
public abstract class AbstractPhaseRule : AbstractRule, Rule {
	protected Phase phase;
	protected WW2TEvent ww2tEvent;
	
	public AbstractPhaseRule (Phase phase_) {
		phase = phase_;
	}

	public override bool Test (string actor) {
		bool canDo = true;
	
		if (actor == ww2t.scenario.attacker && ww2t.scenario.attackerHasEndedPhase) {
			canDo = false;
			tooltip = Tooltip.TOOLTIP_PHASE_ENDED;
		} else if (actor == ww2t.scenario.defender && ww2t.scenario.defenderHasEndedPhase) {
			canDo = false;
			tooltip = Tooltip.TOOLTIP_PHASE_ENDED;
		}
		
		if (canDo && ww2t.scenarioPlayer.GetCurrentPhase () != phase) {
			tooltip = Tooltip.TOOLTIP_PHASE;
			canDo = false;
		}
		if (canDo && ww2t.scenario.actor != WW2T.ACTOR_BOTH && actor != ww2t.scenario.actor) {
			canDo = false;
			tooltip = Tooltip.TOOLTIP_ACTIVE_PLAYER;
		}
		if (canDo && ww2t.scenarioPlayer.onHoldTillOtherPlayerIsReady) {
			canDo = false;
			tooltip = Tooltip.TOOLTIP_ON_HOLD_TILL_OTHER_PLAYER_JOINS;
		}
		if (canDo) {
			if (ww2t.scenarioPlayer.multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_LAN || ww2t.scenarioPlayer.multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_WAN) {
				if (!ww2t.game.net.isConnected) {
					canDo = false;
					tooltip = Tooltip.TOOLTIP_NETWORK_CONNECTION_LOST;
				}
			}
		}
		if (IsAnyEventBlocking ()) {
			tooltip = Tooltip.TOOLTIP_EVENT_BLOCKING;
			canDo = false;
		}

		return canDo;
	}
	
	public virtual bool IsAnyEventBlocking () {
		if (ww2t.scenarioPlayer.GetBlockingEvent () != null) {
			if (ww2t.scenarioPlayer.GetBlockingEvent () != ww2tEvent) {
				return true;
			}
		}
		return false;
	}
	
	public virtual void ShowTooltip (string actor, string item) {
		if (ww2t.scenarioPlayer.GetCurrentPhase () == phase) {
			vM.Display ("ShowToolBarTooltip", new object[] { tooltip, item });
		}
	}
	
	public void Log () {
		if (phase == ww2t.scenarioPlayer.GetCurrentPhase ())
			vM.Log (tooltip, Game.LOG_TYPE_ERROR);
	}
}
