/*
 * An event that may create a new leader from a unit. Probe queues a non-blocking event at the
 * front of the queue only when the original roll is 2. Displaying it calls GenerateLeader, which
 * rolls one die and adds modifiers for nationality, morale, broken state and close-combat ratio.
 * On a final roll under 7, it adds a leader at the unit's location.
 */
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;


public class WW2TFieldPromotionEvent : WW2TEvent {
	public int unitID;
	/// <summary>
	/// Captured at construction and saved with unitID; the private unit reference is restored from
	/// the ID in IsInitialized.
	/// </summary>
	public bool wasBroken;
	Unit unit;
	
	
	public WW2TFieldPromotionEvent() {
		
	}
	
	
	public WW2TFieldPromotionEvent(bool isBlocking_, Unit unit_, string previousActor_)
		: base(isBlocking_, previousActor_) {
		unitID = unit_.id;
		unit = unit_;
		// Only ever set to true here; an unbroken unit leaves it at the default false.
		if (unit.isBroken) {
			wasBroken = true;
		}
	}


	public override void IsInitialized() {
		base.IsInitialized();
		if (unit == null) {
			unit = (Unit)ww2t.scenario.GetCounterByID(unitID);
		}
		hasBeenDisplayed = false;
	}


	/// <summary>
	/// Unlike the blocking events, Free removes no rule and does not unblock, since this event adds
	/// none.
	/// </summary>
	public override void Free() {
		ww2t.scenario.actor = previousActor;
		ww2t.scenarioPlayer.GetCurrentPhase().Refresh();
	}
	
	
	public override void Display() {
		GenerateLeader(ww2t, unit, wasBroken, 0);
		hasBeenDisplayed = true;
	}
	
	
	public static Leader GenerateLeader(WW2T ww2t, Unit unit, bool wasBroken, int ccAttackRatioSmallerOne) {
		Leader leader = null;
		DiceRoll diceroll = ww2t.dice.Roll(1);
		int sum = diceroll.sum;
		DRM drm = new DRM();
		// American, German and British units get one modifier, and KMT, Russian and Italian units
		// get another. Any other nationality gets no nationality modifier.
		if (unit.nationality == Scenario.NATIONALITY_AMERICAN
			|| unit.nationality == Scenario.NATIONALITY_GERMAN
			|| unit.nationality == Scenario.NATIONALITY_BRITISH) {
			drm.AddModifier(DRModifier.FIELD_PROMOTION_NATIONALITY_US_GE_UK());
		}
		else if (unit.nationality == Scenario.NATIONALITY_KMT
			|| unit.nationality == Scenario.NATIONALITY_RUSSIAN
			|| unit.nationality == Scenario.NATIONALITY_ITALIAN) {
			drm.AddModifier(DRModifier.FIELD_PROMOTION_NATIONALITY_KMT_RU_IT());
		}
		// Morale 7 gets no morale modifier.
		if (unit.GetMorale() >= 8) {
			drm.AddModifier(DRModifier.FIELD_PROMOTION_MORALE_GREATER_EQUAL_8());
		}
		else if (unit.GetMorale() <= 6) {
			drm.AddModifier(DRModifier.FIELD_PROMOTION_MORALE_LESS_EQUAL_6());
		}
		if (wasBroken) {
			drm.AddModifier(DRModifier.FIELD_PROMOTION_WAS_BROKEN());
		}
		// Only a negative ratio value adds a modifier; the 0 passed by Display adds nothing.
		if (ccAttackRatioSmallerOne < 0) {
			drm.AddModifier(DRModifier.FIELD_PROMOTION_CC_ATTACK_RATIO(ccAttackRatioSmallerOne));
		}
		ViewEvent viewEvent = new ViewEvent(unit.location);
		viewEvent.AddLine();
		viewEvent.AddValue("Field Promotion");
		viewEvent.AddValue("by " + unit.nationality, Color.blue);
		// drm.result is truncated to an int before it is added.
		int DR = sum + (int)drm.result;
		viewEvent.AddLine();
		viewEvent.AddValue("Original dr + drm = Final dr " + sum + "+" + drm.result + " = " + DR, Color.magenta);
		// A final roll of 6 gives morale 6 and leadership 1. Rolls of 4 or 5 give 7 and 0, rolls
		// of 2 or 3 give 8 and 0, and anything below 2 gives 8 and -1. For example, a roll of 3
		// with DRM -1 gives 2, which makes an 8/0 leader.
		if (DR < 7) {
			int morale = 0;
			int leadership = 0;
			if (DR == 6) {
				morale = 6;
				leadership = 1;
			} else if (DR == 4 || DR == 5) {
				morale = 7;
				leadership = 0;
			} else if (DR == 2 || DR == 3) {
				morale = 8;
				leadership = 0;
			}
			else {
				morale = 8;
				leadership = -1;
			}
			// The leader gets its own copy of the unit's setup condition instead of sharing the
			// unit's instance.
			SetupCondition setupCondition = new SetupCondition(
				unit.setupCondition.turn,
				unit.setupCondition.phase,
				unit.setupCondition.setupAreaID);
			Leader leaderCounter = new Leader(
				unit.nationality,
				unit.owner,
				morale,
				leadership,
				unit.locationID,
				setupCondition);
			ww2t.scenario.AddCounter(leaderCounter);
			leaderCounter.ResetMovement();
			leader = leaderCounter;
			viewEvent.AddLine();
			viewEvent.AddValue(morale + " " + leadership + " Leader #" + leaderCounter.id + " created");
		}
		else {
			viewEvent.AddLine();
			viewEvent.AddValue("Final dr >=7 - No result");
		}
		ww2t.game.vM.Display("ShowEvent", new object[] { viewEvent });
		// Null when the final roll is 7 or more.
		return leader;
	}
	
	
	public static void Probe(WW2T ww2t, int originalDR, Unit unit_) {
		// Only an original roll of exactly 2 triggers the event, and the current actor is kept as
		// its previous actor.
		if (originalDR == 2) {
			ww2t.scenario.QueueEventFirst(new WW2TFieldPromotionEvent(NON_BLOCKING, unit_, ww2t.scenario.actor));
		}
	}

}
