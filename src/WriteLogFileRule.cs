/*
 * Decides whether a log file can be written and writes it. Test allows it only in Scenario mode
 * and before the log is on disk, and keeps the blocking reason in tooltip, which Test_UI, the
 * write command and the tooltip request display.
 */
using UnityEngine;
using System.Xml.Serialization;
using Newtonsoft.Json;

public class WriteLogFileRule : AbstractRule {

	public WriteLogFileRule () : base () {
		this.priority = 160;
	}
		
	public override void IsInitialized() {
		base.IsInitialized ();
	}

	public override bool Test_UI(string actor) {
		bool d = Test(actor);
		if (d) {
			vM.Display ("EnableButton", new object[]{"Write Log..."});
			this.tooltip = "Write Log";
		} else {
			vM.Display ("DisableButton", new object[]{"Write Log..."});
		}
		return d;
	}

	/// <summary>
	/// Both checks always run, so if both fail the written-log tooltip replaces the mode tooltip.
	/// </summary>
	public override bool Test (string actor) {
		this.canDo = true;
		if (ww2t.ww2tmode != WW2TMode.Scenario) {
			this.tooltip = Tooltip.TOOLTIP_NOT_IN_SCENARIO_MODE;
			this.canDo = false;
		}
		if (ww2t.isLogWrittenToDisk) {
			this.tooltip = Tooltip.TOOLTIP_LOG_IS_WRITTEN;
			this.canDo = false;
		}
		return canDo;
	} 

	public bool Command_WriteLogFile(string actor, string logFileName) {
		bool d = Test (actor);
		if (d) {
			vM.Log ("Writing log file...");
			ww2t.StartLogFile (logFileName);
			ww2t.scenarioPlayer.Test ();
		} else {
			vM.Log (tooltip, Game.LOG_TYPE_ERROR);
		}
		return d;
	}
		
	public bool Command_AskCanWriteLogFile(string actor, string item) {
		// Shows whatever tooltip the last Test left, without testing again.
		vM.Display ("ShowToolBarTooltip", new object[]{this.tooltip, item});
		return true;
	}
}
