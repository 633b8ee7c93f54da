public interface Rule : Fact {
	bool Test(string actor);
	bool Test_UI(string actor);
}
