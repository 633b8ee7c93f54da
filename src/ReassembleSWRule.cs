/// <summary>
/// Lets one selected infantry counter reassemble a dismantled support weapon it holds. Test scans
/// the selection and requires exactly one Infantry in good order and exactly one dismantled
/// SupportWeapon; other counter kinds are ignored. It then checks that the infantry holds the
/// weapon, and in the Prep Fire and Defensive Fire phases it also enforces weapon-use limits and an
/// onboard position. Command_ReassembleSW reruns Test, removes the weapon and adds it back with
/// isDismantled cleared, and in those fire phases counts the reassembly as a use. A setup-units
/// event passed to the constructor lets the rule act while that event is blocking.
/// </summary>
public class ReassembleSWRule : AbstractPhaseRule
{
	private SupportWeapon sw;
	private Infantry infantry;
    private WW2TSetupUnitsEvent setupUnitsEvent;

	public ReassembleSWRule(Phase phase_, WW2TEvent ww2tEvent_) : base(phase_)
	{
		this.priority = 180;
        if (ww2tEvent_ != null)
        {
            this.setupUnitsEvent = (WW2TSetupUnitsEvent)ww2tEvent_;
        }
    }

	public override void IsInitialized()
	{
		base.IsInitialized();
	}

    /// <summary>
    /// When the blocking event is this rule's own setup event, it does not count as blocking, so
    /// reassembly stays available during that setup.
    /// </summary>
    public override bool IsAnyEventBlocking() 
    {
        if (this.setupUnitsEvent != null && this.ww2t.scenarioPlayer.GetBlockingEvent() == this.setupUnitsEvent)
        {
	        return false;
        }
        return base.IsAnyEventBlocking();
    }

	public override bool Test_UI(string actor)
	{
		bool ok = Test(actor);
		if (ok)
		{
			this.vM.Display("EnableButton", new object[] { "Reassemble Support Weapon" });
			this.tooltip = "Reassemble Support Weapon";
		}
		else
		{
			this.vM.Display("DisableButton", new object[] { "Reassemble Support Weapon" });
		}
		return ok;
	}
	
	public override bool Test(string actor)
	{
		this.canDo = base.Test(actor);
		if (this.canDo)
		{
			this.sw = null;
			this.infantry = null;
			foreach (PlayerCounter playerCounter in ww2t.selection.GetPlayerCounters(actor, actor))
			{
				if (playerCounter.Is(typeof(Infantry)))
				{
					if (this.infantry != null)
					{
						this.tooltip = Tooltip.TOOLTIP_DISASSEMBLE_SW_SELECT;
						this.canDo = false;
						break;
					}
					this.infantry = (Infantry)playerCounter;
					if (!this.infantry.IsInGoodOrder())
					{
						this.tooltip = Tooltip.TOOLTIP_DISASSEMBLE_SW_GOOD_ORDER;
						this.canDo = false;
						break;
					}
				}
				else if (playerCounter.Is(typeof(SupportWeapon)))
				{
					if (this.sw != null)
					{
						this.tooltip = Tooltip.TOOLTIP_DISASSEMBLE_SW_SELECT;
						this.canDo = false;
						break;
					}
					this.sw = (SupportWeapon)playerCounter;
					if (!this.sw.isDismantled)
					{
						this.tooltip = Tooltip.TOOLTIP_ASSEMBLE_ALREADY;
						this.canDo = false;
						break;
					}
				}
			}
			if (this.canDo)
			{
				if (this.infantry == null || this.sw == null)
				{
					this.tooltip = Tooltip.TOOLTIP_DISASSEMBLE_SW_SELECT;
					this.canDo = false;
				}
			}
			if (this.canDo && !this.infantry.supportWeapons.Contains(this.sw))
			{
				this.tooltip = Tooltip.TOOLTIP_DISASSEMBLE_POSESSION;
				this.canDo = false;
			}
            if (this.canDo)
            {
                if(ww2t.scenario.phaseName == Scenario.PHASE_NAME_PREP_FIRE || ww2t.scenario.phaseName == Scenario.PHASE_NAME_DEFENSIVE_FIRE)
                {
                    int usages = this.infantry.supportWeaponsUsed.Count;
			        // Counts the weapons already used this phase: an SMC or half squad with one
			        // use, or a squad with two, is refused.
			        if ((this.infantry.Is(typeof(SMC)) && usages == 1) || 
			            (this.infantry.Is(typeof(HalfSquad)) && usages == 1) ||
			            (this.infantry.Is(typeof(Squad)) && usages == 2)) 
			        {
				        this.tooltip = Tooltip.TOOLTIP_DISASSEMBLE_USAGE_COUNT;
				        this.canDo = false;
			        }
                    if (this.canDo && this.infantry.IsOffboard())
                    {
                        this.tooltip = Tooltip.TOOLTIP_OFFBOARD;
                        this.canDo = false;
                    }
                }
            }
		}		
		return this.canDo;
    }
	
	public bool Command_ReassembleSW(string actor)
	{
		bool ok = Test(actor);
		if (ok)
		{
			// The weapon is removed while still dismantled and added back only after the flag is
			// cleared, so AddSupportWeapon sees the assembled weapon.
			this.infantry.RemoveSupportWeapon(this.sw);
			this.sw.isDismantled = false;
			this.infantry.AddSupportWeapon(this.sw);
			this.sw.Refresh();
            if (ww2t.scenario.phaseName == Scenario.PHASE_NAME_PREP_FIRE || ww2t.scenario.phaseName == Scenario.PHASE_NAME_DEFENSIVE_FIRE)
            {
                // In the fire phases, reassembly uses up one of the carrier's weapon uses, and the
                // limit check in Test counts it.
                this.infantry.UseSupportWeapon(this.sw);
            }
            this.phase.Test_UI(this.ww2t.guiActor);
        }
		else
		{
			this.Log();
		}
		return ok;
    }
	
	public bool Command_AskCanReassembleSW(string actor, string item)
	{
		this.ShowTooltip(actor, item);
		return true;
	}
}
