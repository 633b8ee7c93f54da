/*
 * Checks whether the actor's single selected broken unit may try to rally itself and, if so, rolls
 * for it. Test chooses the unit, computes selfRallyDRM and flags a field promotion attempt,
 * leaving them in fields that Command_SelfRally uses after rerunning Test. An unmodified 12 causes
 * Casualty Reduction, and a modified roll at or below brokenMorale rallies the unit. The result is
 * shown as a view event, and the unit is recorded so it cannot try again.
 */
using UnityEngine;
//11.7
public class SelfRallyRule : AbstractPhaseRule
{
	private Unit unitToSelfRally;
	/// <summary>
	/// Set when the unit lacks canSelfRally but the attacker may still use the one field promotion.
	/// </summary>
	private bool isFieldPromotion = false;
	/// <summary>
	/// Starts at 1 each Test, gains 4 for desperation morale and loses 1 in Building or Wood.
	/// Example: a desperate unit in Wood gets 1+4-1=4.
	/// </summary>
	private int selfRallyDRM;

	public SelfRallyRule(Phase phase_) : base(phase_)
	{
		priority = 170;
	}

	public override void IsInitialized()
	{
		base.IsInitialized();
	}

	public override bool Test_UI(string actor)
	{
		bool canDo = Test(actor);
		if (canDo)
		{
			vM.Display("EnableButton", "Self Rally");
			tooltip = "Self Rally selected Unit with DRM " + selfRallyDRM;
		}
		else
		{
			vM.Display("DisableButton", "Self Rally");
		}
		return canDo;
	}

	public override bool Test(string actor)
	{
		canDo = base.Test(actor);
		unitToSelfRally = null;
		selfRallyDRM = 1;//11.7.5
		if (canDo && ww2t.selection.GetUnits(actor, actor).Count != 1)
		{
			tooltip = Tooltip.TOOLTIP_SELF_RALLY_SELECT_ONE;
			canDo = false;
		}
		if (canDo)
		{
			foreach (Unit u in ww2t.selection.GetUnits(actor, actor))
			{
				unitToSelfRally = u;
				if (unitToSelfRally.isDesperationMorale)
				{
					selfRallyDRM += 4;//11.7.4
				}
				if (!unitToSelfRally.isBroken)
				{
					tooltip = Tooltip.TOOLTIP_SELF_RALLY_NOT_BROKEN;
					canDo = false;
				}
			}
			if (canDo && unitToSelfRally != null)
			{
				// Another Leader in good order in the same location prevents a non-Leader from
				// rallying itself.
				foreach (PlayerCounter p in unitToSelfRally.hex.GetPlayerCounters(unitToSelfRally.locationID, unitToSelfRally.owner))
				{
					if (p != unitToSelfRally && p.Is(typeof(Leader)))
					{
						Leader l = (Leader) p;
						if(!unitToSelfRally.Is(typeof(Leader)) && l.IsInGoodOrder())
						{
							tooltip = Tooltip.TOOLTIP_SELF_RALLY_LEADER_PRESENT;
							canDo = false;
							break;
						}
					}
				}
			}
			isFieldPromotion = false;
			if (canDo && !unitToSelfRally.canSelfRally)
			{
				// Only one field promotion is allowed, tracked by attackerFieldPromotionMMC, and
				// only the attacker may use it.
				if(ww2t.scenario.attackerFieldPromotionMMC != Counter.NONE)
				{
					tooltip = Tooltip.TOOLTIP_SELF_RALLY_ALREADY_FIELD_PROMOTION;
					canDo = false;
				}else if (actor != ww2t.scenario.attacker)
                {
					tooltip = Tooltip.TOOLTIP_SELF_RALLY_FIELD_PROMOTION_ATTACKER;
					canDo = false;
				}
				else
				{
					isFieldPromotion = true;
				}
			}
			if(canDo)
			{
				// Each unit id may attempt a rally only once while it stays in
				// infantriesAttemptedRally.
				if(ww2t.scenario.infantriesAttemptedRally.Contains(unitToSelfRally.id))
                {
					tooltip = Tooltip.TOOLTIP_RALLY_ONLY_ONCE;
					canDo = false;
                }
                else
                {
					if (unitToSelfRally.location.terrain.Is(typeof(Building)) || unitToSelfRally.location.terrain.Is(typeof(Wood))) //11.7.6
					{
						selfRallyDRM -= 1;
					}
				}
			}
		}
		return canDo;
	}

	public bool Command_SelfRally(string actor)
	{
		bool probe = Test(actor);
		if (probe)
		{
			ViewEvent viewEvent = new ViewEvent();
			viewEvent.AddLocation(unitToSelfRally.location);
			int line = viewEvent.AddLine();
			viewEvent.AddValue(line, "Self Rally", Color.black);
			viewEvent.AddValue(line, ww2t.scenario.GetNationalityBySide(actor), Color.blue);
			//Results
			int crCount = 0;
			int selfRalliedCount = 0;
			int notRalliedCount = 0;
			line = viewEvent.AddLine();
			DiceRoll diceRoll = ww2t.dice.Roll(2);
			int dr = diceRoll.sum;
			int modifiedDr = dr + selfRallyDRM;
			//11.7.3
			if (dr == 12)
			{
				vM.Log("Infantry: " + unitToSelfRally.id + " Self Rally attempt failed with original DR of 12 which results in Casualty Reduction");
				// The unit is replaced by the Casualty Reduction result, which is why the later
				// steps check for null.
				unitToSelfRally = unitToSelfRally.CasualtyReduction(false); //armorpiercing=false
				crCount += 1;
			}else if(modifiedDr <= unitToSelfRally.brokenMorale)
			{
				if(isFieldPromotion)
				{
					// The field promotion is probed with the unmodified roll before the unit is
					// rallied.
					WW2TFieldPromotionEvent.Probe(ww2t, dr, unitToSelfRally);
				}
				unitToSelfRally.Rally();
				selfRalliedCount += 1;
				vM.Log("Infantry: " + unitToSelfRally.id + " succeeded in Self Rally with original DR/final DR of " + dr + "/" + modifiedDr);
			}
			else
			{
				notRalliedCount += 1;
				vM.Log("Infantry: " + unitToSelfRally.id + " Self Rally attempt failed with original DR/final DR of " + dr + "/" + modifiedDr);
			}
			if (unitToSelfRally != null)
			{
				// The DRM is shown with its sign; for example, 4 appears as " +4" and -1 as " -1".
				viewEvent.AddValue(line, unitToSelfRally.GetType().ToString() + " #" + unitToSelfRally.id + "  Morale " + unitToSelfRally.brokenMorale + " DR " + dr + (selfRallyDRM < 0 ? " -" : " +") + Mathf.Abs(selfRallyDRM) + " DRM = ", Color.black);
			}
			viewEvent.AddValue(line, modifiedDr.ToString(), Color.black);
			line = viewEvent.AddLine();
			viewEvent.AddValue(line, "Self Rallied " + selfRalliedCount + " Failed " + notRalliedCount + " CR " + crCount, Color.red);
			vM.Display("ShowEvent", viewEvent);
			if(unitToSelfRally != null)
            {
				// The attempt is recorded whatever the outcome. A field promotion attempt also
				// uses up the attacker's single promotion, even when it fails.
				ww2t.scenario.infantriesAttemptedRally.Add(unitToSelfRally.id);
				if(isFieldPromotion)
                {
					ww2t.scenario.attackerFieldPromotionMMC = unitToSelfRally.id;
				}
			}
			phase.Test_UI(ww2t.guiActor);
		}else
		{
			Log();
		}
		return probe;
	}

	public bool Command_AskCanSelfRally(string actor, string item)
	{
		ShowTooltip(actor, item);
		return true;
	}
}
