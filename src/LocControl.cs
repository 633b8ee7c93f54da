// Control of one location (Scenario.locationControl). Control gained by a dummy unit only lasts until
// the scenario ends: then the side that held the location before the dummy took it holds it again.
public class LocControl
{
		public int					loc;
		public string				side;
		public bool					byDummyUnit;
		public string				sideBeforeDummy;

		public LocControl()
		{
		}

		public LocControl(int loc_, string side_)
		{
			loc = loc_;
			side = side_;
		}

		public void SetControl(string side_, bool byDummyUnit_)
		{
			if(byDummyUnit_ && !byDummyUnit) {
				sideBeforeDummy = side;
			}
			side = side_;
			byDummyUnit = byDummyUnit_;
		}

		public void RemoveDummyControl(WW2T ww2t)
		{
			side = sideBeforeDummy;
			byDummyUnit = false;
			ww2t.map.GetLocationByID(loc).SetControl(side);
		}
}
