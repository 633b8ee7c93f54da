/*
 * Decides whether the match may be saved and performs the save, using the scenario-mode, hotseat
 * and master-or-engine condition of the save-as rule without its WAN refusal. Command_SaveMatch
 * re-runs Test and logs the tooltip reason as an error when refused.
 */
using UnityEngine;

public class SaveMatchRule : AbstractRule
{
	public SaveMatchRule() : base()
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
			vM.Display("EnableButton", "Save Match");
			tooltip = "Save Match";
		}
		else
		{
			vM.Display("DisableButton", "Save Match");
		}
		return canDo;
	}

	public override bool Test(string actor)
	{
		canDo = true;
		if (!(ww2t.ww2tmode == WW2TMode.Scenario &&
			(ww2t.scenarioPlayer.multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_HOTSEAT ||
			(ww2t.scenarioPlayer.multiPlayerChoice != Scenario.MULTIPLAYER_TYPE_HOTSEAT &&
			(ww2t.scenarioPlayer.masterOrClientChoice == ScenarioPlayer.MULTIPLAYER_ROLE_MASTER || actor == WW2T.ACTOR_ENGINE)))))
		{
			tooltip = Tooltip.TOOLTIP_SAVE_MATCH_HOST;
			canDo = false;
		}
		return canDo;
	}

	public bool Command_SaveMatch(string actor)
	{
		bool probe = Test(actor);
		if (probe)
		{
			ww2t.scenarioPlayer.SaveMatch();
		}
		else
		{
			vM.Log(tooltip, Game.LOG_TYPE_ERROR);
		}
		return probe;
	}

	public bool Command_AskCanSaveMatch(string actor, string item)
	{
		// Shows the tooltip left by the latest Test or Test_UI call and always reports success.
		vM.Display("ShowToolBarTooltip", tooltip, item);
		return true;
	}
}
