/*
 * Models a full squad, created from capability data or by merging two half squads: the first half
 * supplies status and movement, and the squad capability supplies combat values. IsInitialized
 * copies the first half's movement history and, if asked, the weapons of both halves, then drops
 * both references. Casualty reduction and Deploy each replace the squad with two half squads,
 * which differ in which half keeps the weapons and whether one is eliminated. A squad counts as
 * size 3 with an inherent portage capacity of 3.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class Squad : MMC {
    /// <summary>
    /// Held only until IsInitialized has copied from them.
    /// </summary>
    private HalfSquad copiedFromHalfSquad1 = null;
    private HalfSquad copiedFromHalfSquad2 = null;
    
	private bool copyWithSupportWeapons;

	public Squad()
		: base() {
	}

	public Squad(string nationality_, string owner_, MMCCapability cap, int locationID_)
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

    public Squad(HalfSquad halfSquad1, HalfSquad halfSquad2, MMCCapability cap, bool copyWithSupportWeapons_)
        : base() {
        copiedFromHalfSquad1 = halfSquad1;
        copiedFromHalfSquad2 = halfSquad2;
        copyWithSupportWeapons = copyWithSupportWeapons_;
        
        nationality = halfSquad1.nationality;
        // Only the first half's state is used; the second half contributes nothing but its
        // weapons.
        setupCondition = halfSquad1.setupCondition;
        owner = halfSquad1.owner;
        clazz = halfSquad1.clazz;
        locationID = halfSquad1.locationID;
        mfLeaderBonus = halfSquad1.mfLeaderBonus;
        mfLeaderBonusSpent = halfSquad1.mfLeaderBonusSpent;
        ppLeaderBonus = halfSquad1.ppLeaderBonus;
        ppLeaderBonusSpent = halfSquad1.ppLeaderBonusSpent;
        ppMalus = halfSquad1.ppMalus;
        mf = halfSquad1.mf;
        mfSpent = halfSquad1.mfSpent;
        mfRoadBonus = halfSquad1.mfRoadBonus;
        mfRoadBonusSpent = halfSquad1.mfRoadBonusSpent;
        isPinned = halfSquad1.isPinned;
        canSelfRally = halfSquad1.canSelfRally;
        isDesperationMorale = halfSquad1.isDesperationMorale;
        isBroken = halfSquad1.isBroken;
        hasMoveEnded = halfSquad1.hasMoveEnded;
        hasAdvanced = halfSquad1.hasAdvanced;
        hasPrepFired = halfSquad1.hasPrepFired;
        hasFirstFired = halfSquad1.hasFirstFired;
        hasFinalFired = halfSquad1.hasFinalFired;
        hasMoved = halfSquad1.hasMoved;
        isAssaulting = halfSquad1.isAssaulting;
        isExhausted = halfSquad1.isExhausted;
        wasExhausted = halfSquad1.wasExhausted;
        isBoundingFire = halfSquad1.isBoundingFire;
        isKIA = halfSquad1.isKIA;
        mustRout = halfSquad1.mustRout;
        canRout = halfSquad1.canRout;
        mustCC = halfSquad1.mustCC;
        isInMelee = halfSquad1.isInMelee;
        isWithdrawingFromMelee = halfSquad1.isWithdrawingFromMelee;
        withdrawToLocation = halfSquad1.withdrawToLocation;
        hasFired = halfSquad1.hasFired;
        isConcealed = halfSquad1.isConcealed;
        isConcealedDuringSetup = halfSquad1.isConcealedDuringSetup;
        isHidden = halfSquad1.isHidden;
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

	public override void IsInitialized() {
		// The base call must run first because it creates the empty list the transfers fill.
		base.IsInitialized();
		if (copiedFromHalfSquad1 != null) {
			terrainsPassed = new List<int>(copiedFromHalfSquad1.terrainsPassed);
			locationsPassed = new List<int>(copiedFromHalfSquad1.locationsPassed);
			differentLocationsPassed = new List<int>(copiedFromHalfSquad1.differentLocationsPassed);
			if (copyWithSupportWeapons) {
                // Both halves are walked through array snapshots, so their lists may change while
                // the weapons move over.
                SupportWeapon[] sws1 = copiedFromHalfSquad1.supportWeapons.ToArray();
                foreach (SupportWeapon sw in sws1) {
                    sw.TransferFromInfantryToInfantry(this);
                }
                SupportWeapon[] sws2 = copiedFromHalfSquad2.supportWeapons.ToArray();
                foreach (SupportWeapon sw in sws2) {
                    sw.TransferFromInfantryToInfantry(this);
                }
            }
			copiedFromHalfSquad1 = null;
            copiedFromHalfSquad2 = null;
		}
	}

	public override int GetSorting() {
		if (IsConcealed()) {
			return base.GetSorting() - 2000;
		}
		else {
			return base.GetSorting();
		}
	}

	public override int GetSizeNumber() {
		return 3;
	}

	public override float GetIPC() {
		return 3;
	}

	/// <summary>
	/// Splits the squad into two halves: one without weapons that is eliminated at once, and one
	/// that keeps the weapons and is returned as the survivor.
	/// </summary>
	public override Infantry CasualtyReduction(bool fromCasualtyMC) {
		Unconceal();
		// The half-squad capability is found by the type's name with the squad's nationality,
		// class and variant.
		MMCCapability cap = ww2t.nationalCapabilitiesChart.GetMMCCapability(nationality, clazz, typeof(HalfSquad).ToString(), variant);
        HalfSquad temp = new HalfSquad(this, cap, HalfSquad.COPY_WITHOUT_SUPPORT_WEAPONS);
        HalfSquad halfSquad = new HalfSquad(this, cap, HalfSquad.COPY_WITH_SUPPORT_WEAPONS);
		ww2t.scenario.AddCounter(temp);
		ww2t.scenario.AddCounter(halfSquad);
        // Both halves are already in the scenario when the weaponless one is killed; only then is
        // the squad deselected and removed.
        temp.KillInAction();
        vM.Log("Squad reduced to Half Squad by CR");
		ww2t.selection.DeselectCounterOnRemove(this);
		ww2t.scenario.RemoveCounter(this);
		return halfSquad;
	}

	/// <summary>
	/// The first half gets every support weapon and the second gets none, while both copy the
	/// squad's movement and status. The squad is deselected and removed after both halves are
	/// added.
	/// </summary>
	public List<HalfSquad> Deploy() {
		List<HalfSquad> halfSquads = new List<HalfSquad>();
		MMCCapability cap = ww2t.nationalCapabilitiesChart.GetMMCCapability(nationality, clazz, typeof(HalfSquad).ToString(), variant);
        HalfSquad halfSquad1 = new HalfSquad(this, cap, HalfSquad.COPY_WITH_SUPPORT_WEAPONS);
        HalfSquad halfSquad2 = new HalfSquad(this, cap, HalfSquad.COPY_WITHOUT_SUPPORT_WEAPONS);
		ww2t.scenario.AddCounter(halfSquad1);
		ww2t.scenario.AddCounter(halfSquad2);
		halfSquads.Add(halfSquad1);
		halfSquads.Add(halfSquad2);
		ww2t.selection.DeselectCounterOnRemove(this);
		ww2t.scenario.RemoveCounter(this);
		return halfSquads;
	}
}
