public enum RulePriority {
	NORMAL = 120
}
