using System;

public interface Fact {
	void Initialize(WW2T ww2t_);
	void IsInitialized();
	void Remove();
	int GetPriority();
	bool Is(Type t);
}
