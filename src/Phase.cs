public interface Phase : Fact {
	void StartPhase();
	void EndPhase();
	void EndPhaseCommand(string actor);
	bool TestCanEndPhase(string actor);
	void Test_UI(string actor);
	void Refresh();
	void AddRule(AbstractPhaseRule rule);
	void RemoveRule(AbstractPhaseRule rule);
}
