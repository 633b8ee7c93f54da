/*
 * Sets up one side's units. When the event blocks, it adds eight setup-related rules to the
 * current phase, but only once. It then makes that side the scenario actor and enables the setup
 * menu. Free removes the same eight rules and unblocks the event. IsInitialized derives the
 * opposing side and clears the displayed flag. Display shows a red notice telling the player to
 * commit the setup.
 */
using UnityEngine;

public class WW2TSetupUnitsEvent : WW2TEvent
{
	public string againstSide;
	public string bySide;
	
	private SetupUnitRule setupUnitRule;
	private SetupAssignSWRule setupAssignSWRule;
	private ConcealUnitRule concealUnitRule;
	private CommitSetupRule commitSetupRule;
	private CreateDummyUnitRule createDummyUnitRule;
	private RemoveDummyUnitRule removeDummyUnitRule;
	private DisassembleSWRule disassembleSWRule;
	private ReassembleSWRule reassembleSWRule;
	
	/// <summary>
	/// Guards AddRules so that repeated Block calls register the rules only once. The parameterless
	/// constructor leaves this flag at its default of false.
	/// </summary>
	private bool haveRulesBeenAdded;
	
	public WW2TSetupUnitsEvent() : base ()
	{
	}
	
	/// <summary>
	/// Passes an empty string to the base as the previous actor. againstSide is not set here,
	/// because IsInitialized fills it in from bySide. Free in this class does not restore any
	/// actor.
	/// </summary>
	public WW2TSetupUnitsEvent(bool isBlocking_,
								string bySide_)
		: base (isBlocking_, string.Empty)
	{
		this.bySide = bySide_;
		
		haveRulesBeenAdded = false;
	}
	
	public override void IsInitialized()
	{
		base.IsInitialized();
		
		// againstSide is recomputed from bySide on every initialization rather than kept from
		// construction.
		this.againstSide = ww2t.scenario.GetOtherSide (this.bySide);
		
		this.hasBeenDisplayed = false;
	}
	
	public override void Block()
	{
		if (this.isBlocking)
		{
			if (!this.haveRulesBeenAdded)
				this.AddRules();
			
			// The setup side becomes the scenario actor before its menu is enabled.
			ww2t.scenario.actor = this.bySide;
			
			// The menu flag is true only when the setup side is the one driving the GUI.
			this.vM.Display ("EnableEventSetupUnitsMenu", new object[] {(this.bySide == this.ww2t.guiActor)});
			this.vM.Display ("ShowActivePlayerColor", null);
		}
	}
	
	/// <summary>
	/// Each rule is built with the current phase and this event, then added to that same phase. The
	/// fields keep the references that Free needs to remove each rule again.
	/// </summary>
	private void AddRules()
	{
		this.setupUnitRule = new SetupUnitRule (
			this.ww2t.scenarioPlayer.GetCurrentPhase(),
			this
		);
		this.ww2t.scenarioPlayer.GetCurrentPhase().AddRule(this.setupUnitRule);
		
		this.setupAssignSWRule = new SetupAssignSWRule (
			this.ww2t.scenarioPlayer.GetCurrentPhase(),
			this
		);
		this.ww2t.scenarioPlayer.GetCurrentPhase().AddRule(this.setupAssignSWRule);
		
		this.concealUnitRule = new ConcealUnitRule (
			this.ww2t.scenarioPlayer.GetCurrentPhase(),
			this
		);
		this.ww2t.scenarioPlayer.GetCurrentPhase().AddRule(this.concealUnitRule);
		
		this.commitSetupRule = new CommitSetupRule (
			this.ww2t.scenarioPlayer.GetCurrentPhase(),
			this
		);
		this.ww2t.scenarioPlayer.GetCurrentPhase().AddRule(this.commitSetupRule);
		
		this.createDummyUnitRule = new CreateDummyUnitRule (
			this.ww2t.scenarioPlayer.GetCurrentPhase(),
			this
		);
		this.ww2t.scenarioPlayer.GetCurrentPhase().AddRule(this.createDummyUnitRule);
		
		this.removeDummyUnitRule = new RemoveDummyUnitRule (
			this.ww2t.scenarioPlayer.GetCurrentPhase(),
			this
		);
		this.ww2t.scenarioPlayer.GetCurrentPhase().AddRule(this.removeDummyUnitRule);
		
		this.disassembleSWRule = new DisassembleSWRule (
			this.ww2t.scenarioPlayer.GetCurrentPhase(),
			this
		);
		this.ww2t.scenarioPlayer.GetCurrentPhase().AddRule(this.disassembleSWRule);
		
		this.reassembleSWRule = new ReassembleSWRule (
			this.ww2t.scenarioPlayer.GetCurrentPhase(),
			this
		);
		this.ww2t.scenarioPlayer.GetCurrentPhase().AddRule(this.reassembleSWRule);
		
		this.haveRulesBeenAdded = true;
	}
	

	/// <summary>
	/// Removes the rules from whichever phase is current when Free is called. That is the phase
	/// they were added to only if the phase has not changed since Block. The actor is left as the
	/// setup side.
	/// </summary>
	public override void Free()
	{
		this.ww2t.scenarioPlayer.GetCurrentPhase().RemoveRule (this.setupUnitRule);
		this.ww2t.scenarioPlayer.GetCurrentPhase().RemoveRule (this.setupAssignSWRule);
		this.ww2t.scenarioPlayer.GetCurrentPhase().RemoveRule (this.concealUnitRule);
		this.ww2t.scenarioPlayer.GetCurrentPhase().RemoveRule (this.commitSetupRule);
		this.ww2t.scenarioPlayer.GetCurrentPhase().RemoveRule (this.createDummyUnitRule);
		this.ww2t.scenarioPlayer.GetCurrentPhase().RemoveRule (this.removeDummyUnitRule);
		this.ww2t.scenarioPlayer.GetCurrentPhase().RemoveRule (this.disassembleSWRule);
		this.ww2t.scenarioPlayer.GetCurrentPhase().RemoveRule (this.reassembleSWRule);
		this.ww2t.scenarioPlayer.UnblockEvent(this);
	}
	
	
	public override void Display()
	{
		// The notice is anchored at the location of hex 0,0, not at any unit's location.
		ViewEvent viewEvent = new ViewEvent (ww2t.map.GetHex (0,0).GetLocation());
		viewEvent.AddLine();
		viewEvent.AddValue ("Setup Units", Color.white);
		viewEvent.AddValue ("by " + ww2t.scenario.GetNationalityBySide (this.bySide), Color.cyan);
		viewEvent.AddLine();
		viewEvent.AddValue ("Commit setup to continue", Color.yellow);

		// This notice goes through ww2t.game.vM, whereas Block uses this.vM.
		ww2t.game.vM.Display ("ShowEventColored", new object[] {viewEvent, Color.red});
		this.hasBeenDisplayed = true;
	}
}
