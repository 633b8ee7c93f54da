using System;
using System.Xml.Serialization;

public abstract class AbstractFact : Fact {
	[XmlIgnore] public WW2T ww2t;
	[XmlIgnore] public ViewManager vM;
	[XmlIgnore] public InputManager iM;
	[XmlIgnore] public int priority;

	public AbstractFact() {
	}

	public void Initialize(WW2T ww2t_) {
		ww2t = ww2t_;
		vM = ww2t.game.vM;
		iM = ww2t.game.iM;
		IsInitialized();
	}

	public virtual void IsInitialized() {
	}

	public virtual void Remove() {
	}

	public int GetPriority() {
		return priority;
	}

	public bool Is(Type t) {
		return t.IsAssignableFrom(GetType());
	}
}
