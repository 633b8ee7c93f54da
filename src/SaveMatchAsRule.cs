/*
 * Decides whether the match may be saved under a new name and performs that save. Test refuses WAN
 * games outright. Otherwise it allows saving only in scenario mode, for hotseat games, or for the
 * master role or the engine actor, and it leaves the refusal reason in tooltip. Test_UI sets the
 * button from that result, and Command_SaveMatchAs re-checks before saving.
 */
using UnityEngine;

public class SaveMatchAsRule : AbstractRule
{
	public SaveMatchAsRule() : base()
	{
		priority = 160;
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
			vM.Display("EnableButton", "Save Match As...");
			tooltip = "Save Match As";
		}
		else
		{
			vM.Display("DisableButton", "Save Match As...");
		}
		return canDo;
	}

	public override bool Test(string actor)
	{
		canDo = true;
		// WAN matches are refused first, so their tooltip is not overwritten by the host-only
		// message below.
		if(ww2t.scenarioPlayer.multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_WAN)
		{
			tooltip = Tooltip.TOOLTIP_SAVE_AS_MATCH_ONLINE;
			canDo = false;
		}
		if(canDo)
		{

			if (!(ww2t.ww2tmode == WW2TMode.Scenario && 
				(ww2t.scenarioPlayer.multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_HOTSEAT || 
				(ww2t.scenarioPlayer.multiPlayerChoice != Scenario.MULTIPLAYER_TYPE_HOTSEAT && 
				(ww2t.scenarioPlayer.masterOrClientChoice == ScenarioPlayer.MULTIPLAYER_ROLE_MASTER || actor == WW2T.ACTOR_ENGINE)))))
			{
				tooltip = Tooltip.TOOLTIP_SAVE_MATCH_HOST;
				canDo = false;
			}
		}
		return canDo;
	}

	public bool Command_SaveMatchAs(string actor, string filename)
	{
		bool probe = Test(actor);
		if (probe)
		{
			ww2t.scenarioPlayer.SaveMatchAs(filename);
		}
		else
		{ 
			vM.Log(tooltip, Game.LOG_TYPE_ERROR);
		}
		return probe;
	}

	public bool Command_AskCanSaveMatchAs(string actor, string item)
	{
		vM.Display("ShowToolBarTooltip", tooltip, item);
		return true;
	}
}
