public interface View {
	void Initialize(ViewManager vM_);
	void Log(string log);
	void Log(string log, int logType);
}
