/*
 * Checks and carries out a rally attempt for the acting side's selected counters. Test scans the
 * selection. It needs exactly one good-order leader and at least one broken infantry unit that has
 * not tried to rally yet, all in one location. It stores the leader, the infantry list, the
 * location and the summed DRM in fields. Command_Rally runs Test again, rolls 2d6 for each stored
 * infantry unit and adds each attempt to the scenario's list so later Tests refuse that unit. It
 * then shows a summary event and runs a concealment check on the leader.
 */
using System.Collections.Generic;
using UnityEngine;

public class RallyRule : AbstractPhaseRule
{
	/// <summary>
	/// Rebuilt on every Test: the leader's leadership DRM, one lower if the rally location is a
	/// Building or Wood. For example, leadership -1 in a Wood gives -2.
	/// </summary>
	private int rallyDRM;
	private List<Infantry> infantriesToRally;
	private Leader leaderThatRallies;
	private Location rallyLocation;

	public RallyRule(Phase phase_) : base(phase_)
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
			this.vM.Display("EnableButton", new object[] { "Rally" });
			this.tooltip = "Rally Unit(s) with DRM " + this.rallyDRM + " and possibly DM DRM per unit";
		}
		else
		{
			this.vM.Display("DisableButton", new object[] { "Rally" });
		}
		return ok;
	}

	public override bool Test(string actor)
	{
		this.canDo = base.Test(actor);
		// All stored state is reset here, so Command_Rally always works on the selection as seen
		// by its own Test call.
		this.infantriesToRally = new List<Infantry>();
		this.leaderThatRallies = null;
		this.rallyLocation = null;
		this.rallyDRM = 0;
		if (this.canDo && this.ww2t.selection.GetPlayerCounters(actor, actor).Count == 0)
		{
			this.tooltip = Tooltip.TOOLTIP_RALLY_SELECT;
			this.canDo = false;
		}
		if (this.canDo)
		{
			// Counters that are not Infantry are skipped and do not fail the test. The first
			// offboard counter, leader not in good order, second leader, repeat attempt or
			// unbroken unit stops the scan with its tooltip.
			foreach (PlayerCounter playerCounter in this.ww2t.selection.GetPlayerCounters(actor, actor))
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
						Leader leader = (Leader)playerCounter;
						if (!leader.IsInGoodOrder())
						{
							this.tooltip = Tooltip.TOOLTIP_RALLY_LEADER_GOOD_ORDER;
							this.canDo = false;
							break;
						}

						if (this.leaderThatRallies == null)
						{
							this.leaderThatRallies = leader;
							this.rallyDRM += this.leaderThatRallies.GetLeadershipDRM();
							if (this.rallyLocation == null)
							{
								this.rallyLocation = this.leaderThatRallies.location;
							}
							else if (this.rallyLocation != this.leaderThatRallies.location)
							{
								this.tooltip = Tooltip.TOOLTIP_RALLY_SAME_LOCATION;
								this.canDo = false;
							}
						}
						else
						{
							this.tooltip = Tooltip.TOOLTIP_RALLY_ONLY_ONE_LEADER;
							this.canDo = false;
							break;
						}
					}
					else
					{
						Infantry infantry = (Infantry)playerCounter;
						if (infantry.isBroken)
						{
                            // A unit may attempt a rally only once, because Command_Rally adds its
                            // id to this list after each attempt.
                            if(this.ww2t.scenario.infantriesAttemptedRally.Contains(infantry.id))
                            {
                                this.tooltip = Tooltip.TOOLTIP_RALLY_ONLY_ONCE;
                                this.canDo = false;
                                break;
                            }
                            this.infantriesToRally.Add(infantry);
                            if (this.rallyLocation == null)
                            {
                                this.rallyLocation = infantry.location;
                            }
                            else if (this.rallyLocation != infantry.location)
                            {
                                this.tooltip = Tooltip.TOOLTIP_RALLY_SAME_LOCATION;
                                this.canDo = false;
                            }
                        }
						else
						{
							this.tooltip = Tooltip.TOOLTIP_RALLY_ONLY_BROKEN;
							this.canDo = false;
							break;
						}
					}
				}
			}
		}
		if (this.canDo)
		{
			// Both a leader and at least one broken unit are required, so a leader on its own
			// cannot rally.
			if (this.leaderThatRallies == null || this.infantriesToRally.Count == 0)
			{
				this.tooltip = Tooltip.TOOLTIP_RALLY_SELECT;
				this.canDo = false;
			}
		}
		if (this.canDo)
		{
			// Building or Wood terrain lowers the DRM by one, which helps because a lower final DR
			// succeeds.
			if (this.rallyLocation.terrain.Is(typeof(Building)) || this.rallyLocation.terrain.Is(typeof(Wood)))
			{
				this.rallyDRM--;
			}
		}
		return this.canDo;
	}

	public bool Command_Rally(string actor)
	{
		// Running Test again refreshes the stored leader, infantry list, location and DRM before
		// they are used.
		bool ok = Test(actor);
		if (ok)
		{
			ViewEvent viewEvent = new ViewEvent(this.rallyLocation);
			int row = viewEvent.AddLine();
			viewEvent.AddValue(row, "Rally", Color.black);
			viewEvent.AddValue(row, this.ww2t.scenario.GetNationalityBySide(actor), Color.blue);
			int nmbCasualtyReduction = 0;
            int nmbRallied = 0;
			int nmbFailed = 0;
			foreach (Infantry infantry in this.infantriesToRally)
			{
				row = viewEvent.AddLine();
				DiceRoll diceRoll = this.ww2t.dice.Roll(2);
				int drSum = diceRoll.sum;
                int desperation = 0;
                int finalDR = 0;
				// An original roll of 12 ignores the DRM and applies Casualty Reduction. The
				// once-only mark goes on the unit that CasualtyReduction returns, if it is not
				// null, and finalDR stays 0 in the display.
				if (drSum == 12)
				{
                    this.vM.Log ("Infantry: " + infantry.id + " Rally attempt failed with original DR of 12 which results in Casualty Reduction");
					Infantry infantryCR = infantry.CasualtyReduction (false);
                    nmbCasualtyReduction++;
                    if(infantryCR != null)
                    {
                        this.ww2t.scenario.infantriesAttemptedRally.Add(infantryCR.id);
                    }
				}
				else
				{
					if (infantry.isDesperationMorale)
					{
                        desperation = 4;
					}
                    // Example: a roll of 7 with rallyDRM -2 and desperation 4 gives a final DR of
                    // 9, which rallies only if brokenMorale is at least 9.
                    finalDR = (drSum + this.rallyDRM + desperation);
					if (finalDR <= infantry.brokenMorale)
					{
						infantry.Rally();
                        nmbRallied++;
						this.vM.Log ("Infantry: " + infantry.id + " succeeded in Rally with original DR/final DR of " + drSum + "/" + finalDR);
					}
					else
					{
						nmbFailed++;
						this.vM.Log ("Infantry: " + infantry.id + " Rally attempt failed with original DR/final DR of " + drSum + "/" + finalDR);
					}
                    this.ww2t.scenario.infantriesAttemptedRally.Add(infantry.id);
				}
				// The DRM shown is rallyDRM plus desperation with an explicit sign, so a total of
				// -2 prints " -2" and 0 prints " +0".
				viewEvent.AddValue( row, infantry.GetType().ToString() + " #" + infantry.id + "  Morale " + infantry.brokenMorale + " DR " + drSum + ((this.rallyDRM + desperation) < 0 ? " -" : " +") + Mathf.Abs(this.rallyDRM + desperation) + " DRM = ", Color.black);
				viewEvent.AddValue( row, finalDR.ToString(), Color.black);
			}
			row = viewEvent.AddLine();
            viewEvent.AddValue(row, "Rallied " + nmbRallied.ToString() + " Failed " + nmbFailed.ToString() + " CR " + nmbCasualtyReduction.ToString(), Color.red);
            this.ww2t.game.vM.Display("ShowEvent", new object[] { viewEvent });
			ConcealmentCheck concealmentCheck = new ConcealmentCheck(this.ww2t);
			List<Unit> units = new List<Unit>();
			// Only the leader goes to the concealment check and reveal request; the rallied
			// infantry do not.
			units.Add(this.leaderThatRallies);
			concealmentCheck.CheckLossWhileInLOSOfGoodOrderEnemyGroundUnit(units, true, false);
			concealmentCheck.RequestRevealEvent(units, actor, this.ww2t.scenario.GetOtherSide(actor));
			// Testing the phase again refreshes button states for the GUI actor now that the
			// attempts are recorded.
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
	public bool Command_AskCanRally(string actor, string item)
	{
		this.ShowTooltip(actor, item);
		return true;
	}
}
