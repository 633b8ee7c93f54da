using Xunit;

public class EngineTests {
	[Fact]
	public void StartsToTheMainMenuAndATypedCommandReachesItsMethod() {
		using (Play play = new Play()) {
			Assert.Contains("Play Match", play.Run("buttons"));
			string output = play.Run("OpenMapEditor");
			Assert.Equal(WW2TMode.MapEditor, play.ww2t.ww2tmode);
			Assert.Contains("Map Editor opened", output);
			Assert.Contains("Error: Unknown command: FooBar", play.Run("FooBar 1 2"));
			Assert.Contains("Map Editor closed", play.Run("click Exit Map Editor"));
			Assert.Equal(WW2TMode.None, play.ww2t.ww2tmode);
		}
	}
}
