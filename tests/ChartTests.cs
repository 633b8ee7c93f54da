using System.Collections.Generic;
using System.Linq;
using Xunit;

// The charts as the game loads them: the infantry fire table and the national capabilities.
public class ChartTests {
	private static void Check(InfantryFireTableResult r, string result, int number, float column) {
		Assert.Equal((result, number, column), (r.result, r.number, r.fpIFT));
	}

	[Fact]
	public void TheFireTableUsesTheColumnAtOrBelowTheFirepowerShiftedAndTheRowOfTheFinalDR() {
		using (Play play = new Play()) {
			play.Run("click Play Match");
			InfantryFireTable ift = play.ww2t.infantryFireTable;
			Check(ift.GetResult(5, 3, 0, 0), InfantryFireTableResult.MC, 2, 4);
			Check(ift.GetResult(40, 1, 0, 0), InfantryFireTableResult.KIA, 5, 36);
			Check(ift.GetResult(4, 2, 0, 0), InfantryFireTableResult.CR, 2, 4);
			// cowering: one column to the left; none left of the first
			Check(ift.GetResult(5, 3, 0, -1), InfantryFireTableResult.MC, 1, 2);
			Check(ift.GetResult(1, 3, 0, -1), InfantryFireTableResult.NONE, 0, 0);
			Check(ift.GetResult(0.5f, 2, 0, 0), InfantryFireTableResult.NONE, 0, 0);
			// a final DR below the first row uses it; one beyond the last row has no effect
			Check(ift.GetResult(2, 2, -4, 0), InfantryFireTableResult.KIA, 1, 2);
			Check(ift.GetResult(36, 12, 3, 0), InfantryFireTableResult.PTC, 0, 36);
			Check(ift.GetResult(36, 12, 4, 0), InfantryFireTableResult.NONE, 0, 36);
			Assert.True(ift.GetResult(1, 4, 0, 0).inflictsDMOnAlreadyBrokenUnits);
			Assert.False(ift.GetResult(1, 5, 0, 0).inflictsDMOnAlreadyBrokenUnits);
			Assert.Equal((6f, 0f), (ift.GetMaximumFirepowerColumn(7), ift.GetMaximumFirepowerColumn(0.5f)));
		}
	}

	[Fact]
	public void ASquadDeploysToItsHalfSquadsAndTheyRecombine() {
		using (Play play = new Play()) {
			play.Run("click Edit Scenario", "click Select Scenario", "click TestScenario", "click Load");
			List<HalfSquad> halves = ((Squad)play.ww2t.GetCounterByID(6)).Deploy();
			Assert.All(halves, h => Assert.Equal((2f, 2f, 7), (h.fp, h.range, h.morale)));
			Squad squad = halves[0].Recombine(halves[1]);
			Assert.Equal((4f, 4f, 7, "447"), (squad.fp, squad.range, squad.morale, squad.variant));
		}
	}
}
