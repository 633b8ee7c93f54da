/// <summary>
/// Reads a saved log file through ww2t.ReadLogFileTimed, allowed only in scenario mode and only
/// while the log has not been written to disk. Test does not call the base test and resets canDo
/// each time; if both checks fail, the written-to-disk tooltip is the one kept. Command_ReadLogFile
/// passes a fixed step of "0.1" as a string, while Command_ReadLogFileTimed lets the caller supply
/// the step.
/// </summary>
public class ReadLogFileRule : AbstractRule
{
	public ReadLogFileRule()
	{
		this.priority = 160;
	}
	public override void IsInitialized()
	{
		base.IsInitialized();
	}

	public override bool Test_UI (string actor)
	{
		bool ok = Test(actor);
		if (ok)
		{
			this.vM.Display("EnableButton", new object[] { "Read Log..." });
			this.tooltip = "Read Log";
		}
		else
		{
			this.vM.Display ("DisableButton", new object[] { "Read Log..." });
		}
		return ok;
	}
	
	public override bool Test(string actor)
	{
		canDo = true;
		if (this.ww2t.ww2tmode != WW2TMode.Scenario)
		{
			tooltip = Tooltip.TOOLTIP_NOT_IN_SCENARIO_MODE;
			canDo = false;
		}
        if (this.ww2t.isLogWrittenToDisk)
        {
            tooltip = Tooltip.TOOLTIP_LOG_IS_WRITTEN;
            canDo = false;
        }
		return canDo;
	}
	
	public bool Command_ReadLogFile(string actor, string logFileName)
	{
		bool ok = Test(actor);
		if (ok)
		{
			this.vM.Log("Reading log file...");
			this.ww2t.ReadLogFileTimed(actor, logFileName, "0.1");
		}
		else
		{
			this.vM.Log (this.tooltip, Game.LOG_TYPE_ERROR);
		}
		return ok;
	}
	
	public bool Command_ReadLogFileTimed(string actor, string logFileName, string deltaTime_)
	{
		bool ok = Test(actor);
		if (ok)
		{
			this.vM.Log("Reading log file...");
			this.ww2t.ReadLogFileTimed(actor, logFileName, deltaTime_);
		}
		else
		{
			this.vM.Log (this.tooltip, Game.LOG_TYPE_ERROR);
		}
		return ok;
	}
	
	public bool Command_AskCanReadLogFile (string actor, string item)
	{
		// Shows the tooltip left by the last Test directly, not through ShowTooltip.
		this.vM.Display ("ShowToolBarTooltip", new object[] { this.tooltip, item });
		return true;
	}
}
