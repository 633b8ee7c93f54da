/*
 * Models a half-size infantry counter, built either from capability data alone or by splitting off
 * a full squad: the split keeps the squad's movement points, spent bonuses and fire and status
 * flags, and takes class-specific combat values from a half-squad capability. The copy constructor
 * only records the source squad. The movement histories and the optional weapon transfer happen
 * later in IsInitialized, which then drops the reference. Recombine reverses the split by building
 * a full squad from two halves and swapping the counters in the scenario. A half squad counts as
 * size 2 with an inherent portage capacity of 2, and casualty reduction eliminates it outright.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class HalfSquad : MMC {
	public static bool COPY_WITH_SUPPORT_WEAPONS = true;

	/// <summary>
	/// Computed once from COPY_WITH_SUPPORT_WEAPONS at static initialisation, so it is always its
	/// negation unless either field is reassigned later; both serve as readable boolean arguments
	/// to the copy constructors.
	/// </summary>
	public static bool COPY_WITHOUT_SUPPORT_WEAPONS = !COPY_WITH_SUPPORT_WEAPONS;

	/// <summary>
	/// Set only between the copy constructor and IsInitialized, so a later IsInitialized call does
	/// not repeat the copy.
	/// </summary>
	private Squad copiedFromSquad = null;

	private bool copyWithSupportWeapons;

	public HalfSquad()
		: base() {
	}

	/// <summary>
	/// Movement spent, leader bonuses and phase flags come from the squad, so the half continues
	/// the turn with the same remaining MF and fire status. Nationality and class also come from
	/// the squad, while variant and all combat values come from cap.
	/// </summary>
	public HalfSquad(Squad squad, MMCCapability cap, bool copyWithSupportWeapons_)
		: base() {
		copiedFromSquad = squad;
		copyWithSupportWeapons = copyWithSupportWeapons_;        
		nationality = squad.nationality;
		setupCondition = squad.setupCondition;
		owner = squad.owner;
		clazz = squad.clazz;
		locationID = squad.locationID;
		mfLeaderBonus = squad.mfLeaderBonus;
		mfLeaderBonusSpent = squad.mfLeaderBonusSpent;
		ppLeaderBonus = squad.ppLeaderBonus;
		ppLeaderBonusSpent = squad.ppLeaderBonusSpent;
		ppMalus = squad.ppMalus;
		mf = squad.mf;
		mfSpent = squad.mfSpent;
		mfRoadBonus = squad.mfRoadBonus;
		mfRoadBonusSpent = squad.mfRoadBonusSpent;
		isPinned = squad.isPinned;
		canSelfRally = squad.canSelfRally;
		isDesperationMorale = squad.isDesperationMorale;
		isBroken = squad.isBroken;
		hasMoveEnded = squad.hasMoveEnded;
		hasAdvanced = squad.hasAdvanced;
		hasPrepFired = squad.hasPrepFired;
		hasFirstFired = squad.hasFirstFired;
		hasFinalFired = squad.hasFinalFired;
		hasMoved = squad.hasMoved;
		isAssaulting = squad.isAssaulting;
		isExhausted = squad.isExhausted;
		wasExhausted = squad.wasExhausted;
		isBoundingFire = squad.isBoundingFire;
		isKIA = squad.isKIA;
		mustRout = squad.mustRout;
		canRout = squad.canRout;
		mustCC = squad.mustCC;
		isInMelee = squad.isInMelee;
		isWithdrawingFromMelee = squad.isWithdrawingFromMelee;
		withdrawToLocation = squad.withdrawToLocation;
		hasFired = squad.hasFired;
		isConcealed = squad.isConcealed;
		isConcealedDuringSetup = squad.isConcealedDuringSetup;
		isHidden = squad.isHidden;
		variant = cap.variant;
		fp = cap.fp;
		range = cap.range;
		morale = cap.morale;
		assaultFire = cap.assaultFire;
		sprayingFire = cap.sprayingFire;
		elr = cap.elr;
		brokenMorale = cap.brokenMorale;
		smokePlacementExponent = cap.smokePlacementExponent;
		bpv = cap.bpv;
	}

	public HalfSquad(string nationality_, string owner_, MMCCapability cap, int locationID_)
		: base() {
		nationality = nationality_;
		setupCondition = SetupCondition.DEFAULT();
		owner = owner_;
		clazz = cap.clazz;
		variant = cap.variant;
		fp = cap.fp;
		range = cap.range;
		morale = cap.morale;
		assaultFire = cap.assaultFire;
		sprayingFire = cap.sprayingFire;
		elr = cap.elr;
		brokenMorale = cap.brokenMorale;
		smokePlacementExponent = cap.smokePlacementExponent;
		bpv = cap.bpv;
		locationID = locationID_;
	}

	public override void IsInitialized() {
		// Runs first because the base call creates the empty supportWeapons list that the weapon
		// transfer below fills.
		base.IsInitialized();
		if (copiedFromSquad != null) {
			// Fresh lists are made so that later moves of this half do not change the source
			// squad's history.
			terrainsPassed = new List<int>(copiedFromSquad.terrainsPassed);
			locationsPassed = new List<int>(copiedFromSquad.locationsPassed);
			differentLocationsPassed = new List<int>(copiedFromSquad.differentLocationsPassed);
			if (copyWithSupportWeapons) {
				// The loop iterates an array snapshot, so the source list may change while each
				// weapon is moved over.
				SupportWeapon[] sws = copiedFromSquad.supportWeapons.ToArray();
				foreach (SupportWeapon sw in sws) {
					sw.TransferFromInfantryToInfantry(this);
				}
			}
			copiedFromSquad = null;
		}
	}

	public override int GetSizeNumber() {
		return 2;
	}

	public override void KillInAction() {
		base.KillInAction();
	}

    /// <summary>
    /// Returns null to tell the caller that no unit survives the reduction.
    /// </summary>
    public override Infantry CasualtyReduction(bool fromCasualtyMC) {
        KillInAction();
        vM.Log("Half Squad killed by CR");
        return null;
    }

	public override int GetSorting() {
		if (IsConcealed()) {
			return base.GetSorting() - 1000;
		}
		else {
			return base.GetSorting();
		}
	}

	public override float GetIPC() {
		return 2;
	}

	/// <summary>
	/// Looks up the full-squad capability for the same nationality, class and variant. The new
	/// squad takes its status from this half and weapons from both halves. The new counter is added
	/// before both halves are deselected and removed.
	/// </summary>
	public Squad Recombine(HalfSquad otherHalfSquad) {
		MMCCapability cap = ww2t.nationalCapabilitiesChart.GetMMCCapability(nationality, clazz, typeof(Squad).ToString(), variant);
		Squad squad = new Squad(this, otherHalfSquad, cap, COPY_WITH_SUPPORT_WEAPONS);
		ww2t.scenario.AddCounter(squad);
		ww2t.selection.DeselectCounterOnRemove(this);
		ww2t.selection.DeselectCounterOnRemove(otherHalfSquad);
		ww2t.scenario.RemoveCounter(this);
		ww2t.scenario.RemoveCounter(otherHalfSquad);
		return squad;
	}
}
