/*
 * Holds the tooltip and canDo state shared by rules; both default tests refuse.
 */
using System;

public abstract class AbstractRule : AbstractFact, Rule {
	protected String tooltip;
	protected bool canDo;

	public AbstractRule () : base () {
	}

	public virtual bool Test_UI (string actor) {
		return false;
	}

	public virtual bool Test (string actor) {
		return false;
	}
	
}
