/*
 * Checks and carries out the recombining of two half squads under one leader for the acting side.
 * Test needs a selection of exactly three units: one good-order leader and two good-order half
 * squads of the same clazz and variant. All three must share the leader's location, and none may
 * already be in the scenario's recombine list. Command_RecombineHalfSquad runs Test again and
 * recombines the first half squad with the second. It then records the new squad and the leader in
 * that list so neither can recombine again, and runs a concealment check on both.
 */
using System.Collections.Generic;

public class RecombineHalfSquadRule : AbstractPhaseRule
{
	private List<HalfSquad> halfSquads;
	private Leader leader;

	public RecombineHalfSquadRule(Phase phase_) : base(phase_)
	{
		this.priority = 170;
	}

	public override void IsInitialized()
	{
		base.IsInitialized();
	}

	public override bool Test_UI(string actor)
	{
		bool ok = Test(actor);
		if (ok)
		{
			this.vM.Display("EnableButton", new object[] { "Recombine Half Squad" });
			this.tooltip = "Recombine Half Squads as their sole action";
		}
		else
		{
			this.vM.Display("DisableButton", new object[] { "Recombine Half Squad" });
		}
		return ok;
	}

	public override bool Test(string actor)
	{
		this.canDo = base.Test(actor);
		this.halfSquads = new List<HalfSquad>();
		this.leader = null;
		if (this.canDo)
		{
		    // An empty clazz means no half squad has been seen yet. The first one sets the clazz
		    // and variant that the second must match.
		    string clazz = string.Empty;
		    string variant = string.Empty;
			foreach (PlayerCounter playerCounter in this.ww2t.selection.GetUnits(actor, actor))
			{
				if (playerCounter.IsOffboard())
				{
					this.tooltip = Tooltip.TOOLTIP_OFFBOARD;
					this.canDo = false;
					break;
				}
				if (this.canDo && playerCounter.Is(typeof(Infantry)))
				{
					if (playerCounter.Is(typeof(Leader)))
					{
						if (this.leader != null)
						{
							// A second leader reuses the rally rule's one-leader tooltip.
							this.tooltip = Tooltip.TOOLTIP_RALLY_ONLY_ONE_LEADER;
							this.canDo = false;
							break;
						}

						this.leader = (Leader)playerCounter;
						if (!this.leader.IsInGoodOrder())
						{
							this.tooltip = Tooltip.TOOLTIP_RECOMBINE_HALF_SQUAD_LEADER_GOOD_ORDER;
							this.canDo = false;
							break;
						}
					    if (this.ww2t.scenario.infantriesAttemptedRecombine.Contains(this.leader.id))
					    {
					        this.tooltip = Tooltip.TOOLTIP_RECOMBINE_HALF_SQUAD_ONLY_ONCE;
					        this.canDo = false;
					        break;
					    }
					}
					else if (playerCounter.Is(typeof(HalfSquad)))
					{
						HalfSquad halfSquad = (HalfSquad)playerCounter;
						if (!halfSquad.IsInGoodOrder())
						{
							this.tooltip = Tooltip.TOOLTIP_RECOMBINE_HALF_SQUAD_SQUAD_GOOD_ORDER;
							this.canDo = false;
							break;
						}
					    if (this.ww2t.scenario.infantriesAttemptedRecombine.Contains(halfSquad.id))
					    {
					        this.tooltip = Tooltip.TOOLTIP_RECOMBINE_HALF_SQUAD_ONLY_ONCE;
					        this.canDo = false;
					        break;
					    }
						if (clazz == string.Empty)
						{
							clazz = halfSquad.clazz;
							variant = halfSquad.variant;
						}
						else if (halfSquad.clazz != clazz || halfSquad.variant != variant)
						{
							this.tooltip = Tooltip.TOOLTIP_RECOMBINE_HALF_SQUAD_CLAZZ;
							this.canDo = false;
							break;
						}
						this.halfSquads.Add(halfSquad);
					}
				}
			}
		}
		if (this.canDo)
		{
			// This counts every selected unit, not only infantry, so an extra unit of another type
			// fails here even though the scan skipped it.
			if (this.ww2t.selection.GetUnits(actor, actor).Count != 3 || this.halfSquads.Count != 2 || this.leader == null)
			{
				this.tooltip = Tooltip.TOOLTIP_RECOMBINE_HALF_SQUAD_SELECT;
				this.canDo = false;
			}
		}
		if (this.canDo)
		{
		    // Location is checked only against the leader, so two half squads that each match it
		    // are also in the same place.
		    foreach (var halfSquad in this.halfSquads)
		    {
		        if (halfSquad.location != this.leader.location)
		        {
		            this.tooltip = Tooltip.TOOLTIP_RECOMBINE_HALF_SQUAD_LOCATION;
		            this.canDo = false;
		            break;
		        }
		    }
		}
		return this.canDo;
	}

	public bool Command_RecombineHalfSquad(string actor)
	{
		bool ok = Test(actor);
		if (ok)
		{
			// The returned squad's id goes into the recombine list in place of the half squads'
			// ids.
			Squad squad = this.halfSquads[0].Recombine(this.halfSquads[1]);
			this.vM.Log("Half Squads recombined into Squad # " + squad.id);
		    this.ww2t.scenario.infantriesAttemptedRecombine.Add(squad.id);
		    this.ww2t.scenario.infantriesAttemptedRecombine.Add(this.leader.id);
			ConcealmentCheck concealmentCheck = new ConcealmentCheck(this.ww2t);
			List<Unit> units = new List<Unit>();
			units.Add(this.leader);
			units.Add(squad);
			// The leader and the new squad both go through the concealment loss check and reveal
			// request.
			concealmentCheck.CheckLossWhileInLOSOfGoodOrderEnemyGroundUnit(units, true, false);
			concealmentCheck.RequestRevealEvent(units, actor, this.ww2t.scenario.GetOtherSide(actor));
			// Refreshes the phase's button states for the GUI actor after the recombination.
			this.phase.Test_UI(this.ww2t.guiActor);
		}
		else
		{
			this.Log();
		}
		return ok;
	}
	
	/// <summary>
	/// Always returns true after showing the tooltip for item.
	/// </summary>
	public bool Command_AskCanRecombineHalfSquad(string actor, string item)
	{
		this.ShowTooltip(actor, item);
		return true;
	}
}
