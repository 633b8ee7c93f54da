using System.Collections.Generic;

// A label flag drawn on a counter (SpriteManager.AddCounterFlag): the fire a unit or support weapon
// has made this phase, and concealment. TEXT and SPRITE_ATLAS_INDICES are indexed by type; an atlas
// index also picks the label colour (SpriteManager.COUNTER_FLAG_LABEL_COLORS has 8 entries).
public class CounterFlag {
	public const int TYPE_PREP_FIRE = 0;
	public const int TYPE_FINAL_FIRE = 1;
	public const int TYPE_FIRST_FIRE = 2;
	public const int TYPE_CONCEALED = 3;

	public static string[] TEXT = { "Prep Fire", "Final Fire", "First Fire", "Concealed" };
	public static int[] SPRITE_ATLAS_INDICES = { 0, 1, 2, 3 };

	public int type;

	public CounterFlag(int type_) {
		type = type_;
	}

	// The same flags SpriteManager puts on a support weapon: one fire flag (prep, else final, else first),
	// then concealment.
	public static List<CounterFlag> GetCounterFlags(Unit u) {
		List<CounterFlag> flags = new List<CounterFlag>();
		if (u.hasPrepFired) {
			flags.Add(new CounterFlag(TYPE_PREP_FIRE));
		} else if (u.hasFinalFired) {
			flags.Add(new CounterFlag(TYPE_FINAL_FIRE));
		} else if (u.hasFirstFired) {
			flags.Add(new CounterFlag(TYPE_FIRST_FIRE));
		}
		if (u.IsConcealed()) {
			flags.Add(new CounterFlag(TYPE_CONCEALED));
		}
		return flags;
	}
}
