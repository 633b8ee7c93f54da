public interface NetSync {
	void SendCommand(string command);
	void SendScenarioHash();
	void SendStartGamePlay(string playerType, string matchName, string scenarioFilename, bool fromAutosave, string otherPlayersGameVersion);
	void SendOtherPlayerIsReady();
}
