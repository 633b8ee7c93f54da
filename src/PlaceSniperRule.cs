/*
 * Lets a side place its Sniper counter on a hex chosen by how close it lies to the other side's
 * units. Test reads the current selection and takes the first selected Sniper. It then recomputes
 * and highlights the allowed hexes through DetermineHexes, and checks that exactly one selected
 * location lies among them. The sniper and hex it finds are cached in fields that
 * Command_PlaceSniper uses right after its own Test call. targetHexes holds one entry for each of
 * the scenario's two sides, must be built by IsInitialized before any Test, and every side passed
 * in must be one of those two keys.
 */
using System.Collections.Generic;

public class PlaceSniperRule : AbstractPhaseRule
{
	/// <summary>
	/// Highlighted hexes per side; ClearTargetHexes resets each hex's isTarget flag before emptying
	/// the list, so the list and the flags must stay in step.
	/// </summary>
	protected Dictionary<string, List<Hex>> targetHexes;
	protected Hex hex;
	protected Sniper sniper;

	public PlaceSniperRule(Phase phase_, WW2TEvent ww2tEvent_) : base(phase_)
	{
		this.priority = 160;
	    this.ww2tEvent = ww2tEvent_;
	}

	public override void IsInitialized()
	{
		this.targetHexes = new Dictionary<string, List<Hex>>();
		this.targetHexes.Add(this.ww2t.scenario.attacker, new List<Hex>());
		this.targetHexes.Add(this.ww2t.scenario.defender, new List<Hex>());
		base.IsInitialized();
	}

	public override bool Test_UI(string actor)
	{
		bool ok = Test(actor);
		if (ok)
		{
			this.vM.Display("EnableButton", new object[] { "Place Sniper" });
			this.tooltip = "Place Sniper on one of the highlighted hexes";
		}
		else
		{
			this.vM.Display("DisableButton", new object[] { "Place Sniper" });
		}
		return ok;
	}

	public override bool Test(string actor)
	{
		this.canDo = base.Test(actor);
		// With nothing selected, the previous highlights are removed so no stale target set stays
		// on the map.
		if (this.canDo && this.ww2t.selection.GetPlayerCounters(actor, actor).Count == 0)
		{
			this.tooltip = Tooltip.TOOLTIP_SETUP_SELECT_SNIPER;
			this.canDo = false;
			this.ClearTargetHexes(actor);
		}
		if (this.canDo)
		{
			this.sniper = null;
			foreach (PlayerCounter playerCounter in this.ww2t.selection.GetPlayerCounters(actor, actor))
			{
				if (playerCounter.Is(typeof(Sniper)))
				{
					this.sniper = (Sniper)playerCounter;
					break;
				}
			}

			if (this.sniper == null)
			{
				this.tooltip = Tooltip.TOOLTIP_SETUP_SELECT_SNIPER;
				this.canDo = false;
				this.ClearTargetHexes(actor);
			}
		}
		if (this.canDo)
		{
			// Runs as soon as a sniper is selected, so the highlights appear even while the
			// location check below still fails.
			this.DetermineHexes(actor);
		}
		if (this.canDo && this.ww2t.selection.GetLocations(actor).Count != 1)
		{
			this.tooltip = Tooltip.TOOLTIP_SETUP_SNIPER_LOCATION;
			this.canDo = false;
		}
		if (this.canDo)
		{
			this.hex = this.ww2t.selection.GetLocations(actor)[0].hex;
			if (!this.targetHexes[actor].Contains(this.hex))
			{
				this.tooltip = Tooltip.TOOLTIP_SETUP_SNIPER_LOCATION;
				this.canDo = false;
			}
		}
		return this.canDo;
	}

	/// <summary>
	/// For each empty onboard hex, counts how many distinct hexes holding the other side's units
	/// have it within rings 1 to 6, and keeps the hexes with the highest count. Example: units sit
	/// in hexes A and B; hex X lies within 6 of both and scores 2, hex Y lies near only A and
	/// scores 1, so X stays and Y goes. If the other side has no onboard units, every onboard hex
	/// is allowed.
	/// </summary>
	private void DetermineHexes(string actor)
	{
		string side = this.ww2t.scenario.GetOtherSide(actor);
		this.ClearTargetHexes(actor);
		this.ClearTargetHexes(side);
		int maxCount = 0;
		List<Hex> entrenchedCenterHexes = new List<Hex>();
		foreach (Unit unit in this.ww2t.scenario.GetUnits(side))
		{
			if (!entrenchedCenterHexes.Contains(unit.location.hex) && !unit.location.hex.IsOffboard())
			{
				entrenchedCenterHexes.Add(unit.location.hex);
			}
		}

		if (entrenchedCenterHexes.Count == 0)
		{
			foreach (Hex hex in this.ww2t.map.GetHexagons())
			{
				if (!hex.IsOffboard())
				{
					this.targetHexes[actor].Add(hex);
				}
			}
		}
		else
		{
			Dictionary<Hex, int> entrenchmentLocationHexes = new Dictionary<Hex, int>();
			foreach (Hex entrenchedCenterHex in entrenchedCenterHexes)
			{
				for (int ring = 1; ring <= 6; ring++)
				{
					List<HexCubeCoord> hexCubeCoords = HexCubeCoord.RING(entrenchedCenterHex.cubeCoord, ring);
					foreach (HexCubeCoord hexCubeCoord in hexCubeCoords)
					{
						Hex hex = this.ww2t.map.GetHexByCubeCoord(hexCubeCoord);
						if (hex != null && !hex.IsOffboard() && hex.GetUnits(side).Count == 0)
						{
							if (!entrenchmentLocationHexes.ContainsKey(hex))
							{
								entrenchmentLocationHexes.Add(hex, 1);
							}
							else
							{
								entrenchmentLocationHexes[hex]++;
							}
							// A new higher count empties the list before the hex is added below,
							// but only while maxCount is 5 or less; once it reaches 6, later hexes
							// are added without clearing.
							if (entrenchmentLocationHexes[hex] > maxCount && maxCount <= 5)
							{
								this.targetHexes[actor].Clear();
								maxCount = entrenchmentLocationHexes[hex];
							}
							if (entrenchmentLocationHexes[hex] >= maxCount)
							{
								this.targetHexes[actor].Add(hex);
							}
						}
					}
				}
			}
		}

		foreach (Hex hex in this.targetHexes[actor])
		{
			hex.isTarget = true;
			hex.RefreshTarget();
		}
	}

	public bool Command_PlaceSniper(string actor)
	{
		bool ok = Test(actor);
		if (ok)
		{
			this.PlaceSniperInternal(actor);
		}
		else
		{
			Log();
		}
		return ok;
	}

	private void PlaceSniperInternal(string actor)
	{
		// Uses the sniper and hex cached by the Test call made just before in Command_PlaceSniper.
		this.sniper.Place(this.hex.GetLocation());
		this.vM.Log("Sniper placed");
		this.phase.Test_UI(this.ww2t.guiActor);
	}

	public bool Command_AskCanPlaceSniper(string actor, string item)
	{
		this.ShowTooltip(actor, item);
		return true;
	}

	public void ClearTargetHexes(string side)
	{
		foreach (Hex hex in this.targetHexes[side])
		{
			hex.isTarget = false;
			hex.RefreshTarget();
		}

		this.targetHexes[side].Clear();
	}
}
