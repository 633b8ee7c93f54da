public enum FireAttackType {
	PrepFire,
	FirstFire,
	FinalFire,
	AdvancingFire,
	ThrownDC,
	PlacedDC
}
