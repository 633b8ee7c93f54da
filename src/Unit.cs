/*
 * Tracks a counter's state across a turn: movement factors and the path taken, which fire it has
 * used, concealment and hiding, and its morale status. Move, Rout and LowCrawl add the cost to
 * mfSpent and end in SetLocation, which also makes the scenario update line of sight for the unit.
 * Move appends to lists that ResetMovement creates, so ResetMovement has to run first. Pin task
 * checks and morale checks roll two dice and compare the final roll with morale. The result can
 * pin, break or reduce the unit, and the raw roll is then passed to the sniper probe.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Collections.Generic;

/// <summary>
/// XmlInclude lets XmlSerializer read and write Infantry and Dummy objects stored through a
/// Unit-typed reference.
/// </summary>
[XmlInclude(typeof(Infantry)), XmlInclude(typeof(Dummy))]
public class Unit : PlayerCounter {
  /// <summary>
  /// Rout and LowCrawl both lower mf and raise mfSpent; Move only raises mfSpent.
  /// </summary>
  public float mf, mfSpent, mfRoadBonus, mfRoadBonusSpent;
  public bool hasMoveEnded, hasAdvanced;
  public bool hasPrepFired, hasFirstFired, hasFinalFired;
  public bool hasMoved, hasLowCrawled;
  public bool isAssaulting;
  public bool isPinned, isExhausted, wasExhausted;
  public bool isBoundingFire;
  public bool isKIA;
  public bool mustRout, canRout, canReveal;
  public bool mustCC, isInMelee, isWithdrawingFromMelee;
  public int withdrawToLocation;
  public bool hasFired;
  public bool isConcealed, isConcealedDuringSetup;
  public bool isHidden, isHiddenDuringSetup;
  public int morale;
  public int brokenMorale;
  public bool canSelfRally, isDesperationMorale, isBroken;
  /// <summary>
  /// locationsPassed keeps every location left, in order and with repeats; differentLocationsPassed
  /// keeps each id once; terrainsPassed gets one terrain ID per step.
  /// </summary>
  public List<int> locationsPassed;
  public List<int> differentLocationsPassed;
  public List<int> terrainsPassed;
  public bool isTemporarilyImmobilized;

  /// <summary>
  /// XmlIgnore keeps this value out of saved XML, so it reads as 0 after loading.
  /// </summary>
  [XmlIgnore]
  public float mfRoadBonusWouldBe;

  public Unit() {
  }

  public override void IsInitialized() {
    base.IsInitialized();
  }

  /// <summary>
  /// Spent counters are zeroed and the path lists replaced before MovementPhase.ResetUnitMF runs;
  /// hasMoved is not cleared here.
  /// </summary>
  public virtual void ResetMovement() {
    hasMoveEnded = false;
    hasAdvanced = false;
    isAssaulting = false;
    hasLowCrawled = false;
    mfSpent = 0;
    mfRoadBonusSpent = 0;

    terrainsPassed = new List<int>();
    locationsPassed = new List<int>();
    differentLocationsPassed = new List<int>();
    MovementPhase.ResetUnitMF(this);
  }

  public virtual void Move(float mfCost, Location targetLocation) {

    mfSpent += mfCost;

    LocationDirection direction = location.GetLocationDirectionTo(targetLocation);
    // Same, Up and Down steps cross no hex side, so the terrain of the location being left is
    // recorded; any other step records the terrain of the hex side crossed.
    if (direction == LocationDirection.Same || direction == LocationDirection.Up || direction == LocationDirection.Down) {
      terrainsPassed.Add(location.terrainID);
    } else {
      HexSide hexSide = hex.GetHexSideByDirection((Direction)direction);
      terrainsPassed.Add(hexSide.terrainID);
    }

    // The location is recorded before SetLocation, so it is the one being left. For example, A to
    // B to A to B gives locationsPassed [A,B,A] and differentLocationsPassed [A,B].
    locationsPassed.Add(location.id);
    if (!differentLocationsPassed.Contains(location.id)) {
      differentLocationsPassed.Add(location.id);
    }
    hasMoved = true;

    SetLocation(targetLocation);
  }

  public virtual void Rout(float mfCost, Location location_) {

    mf -= mfCost;
    mfSpent += mfCost;

    SetLocation(location_);
  }

  public virtual void LowCrawl(float mfCost, Location location_) {
    mf -= mfCost;
    mfSpent += mfCost;
    hasLowCrawled = true;
    SetLocation(location_);
  }

  public virtual void EndMove() {
    mf = 0;
    hasMoveEnded = true;
  }

  /// <summary>
  /// Every Move, Rout and LowCrawl passes through here, so line of sight is recomputed after each
  /// step.
  /// </summary>
  public override void SetLocation(Location location_) {
    base.SetLocation(location_);
    ww2t.scenario.UpdateLOSUnit(this);
  }

  /// <summary>
  /// Counts every recorded step, including Same, Up and Down steps that cross no hex side.
  /// </summary>
  public int HexSidesPassed() {
    return terrainsPassed.Count;
  }

  /// <summary>
  /// Counts steps whose recorded terrain is road or offboard; terrains [road, woods, offboard] give
  /// 2.
  /// </summary>
  public int HexSidesPassedOnRoadOrOffboard() {
    int ret = 0;
    for (int i = 0; i < terrainsPassed.Count; i++) {
      if (ww2t.map.terrainByID[terrainsPassed[i]].id == Terrain2D.ID_ROAD || ww2t.map.terrainByID[terrainsPassed[i]].id == Terrain2D.ID_OFFBOARD) {
        ret++;
      }
    }
    return ret;
  }

  public virtual bool IsInGoodOrder() {
    bool ret = true;
    if (isInMelee || isBroken) {
      ret = false;
    }
    return ret;
  }

  /// <summary>
  /// Concealment from setup counts the same as concealment gained in play.
  /// </summary>
  public virtual bool IsConcealed() {
    return isConcealed | isConcealedDuringSetup;
  }

  public bool IsHidden() {
    return isHidden | isHiddenDuringSetup;
  }

  public void Pin() {
    if (isBroken) {
      vM.Log("Unit # " + this.id + " could not be Pinned since already Broken");
    } else {
      this.isPinned = true;
    }
  }

  public void Exhaust() {
    this.isExhausted = true;
    this.isAssaulting = false;
  }

  public void TI() {
    this.isTemporarilyImmobilized = true;
  }

  public bool IsKnownEnemy() {
    return !IsConcealed();
  }

  /// <summary>
  /// Known to toUnit only when unconcealed and the scenario reports line of sight from this unit to
  /// toUnit.
  /// </summary>
  public virtual bool IsKnownEnemy(Unit toUnit) {
    bool ret = true;
    if (this.IsConcealed()) {
      ret = false;
    } else if (!ww2t.scenario.HasUnitLOSToUnit(this, toUnit)) {
      ret = false;
    }
    return ret;
  }

  public void Conceal() {
    this.isConcealed = true;
  }

  public virtual void Unconceal() {
    isConcealed = false;
  }

  public override void Hide() {
    this.isHidden = true;
  }

  public void HideDuringSetup() {
    isHiddenDuringSetup = true;
  }

  public void Unhide() {
    isHidden = false;
    isHiddenDuringSetup = false;
  }

  public virtual int GetSizeNumber() {
    return 3;
  }

  public virtual float GetMFWithWouldBeBonuses() {
    return mf + mfRoadBonusWouldBe;
  }

  /// <summary>
  /// Pins only when finalDR is above morale; an equal roll passes. With morale 7, a finalDR of 8
  /// pins and 7 passes. A broken unit is never pinned, and its result stays as the constructor set
  /// it.
  /// </summary>
  public PinTaskCheckResult PinTaskCheck(int number) {
    DiceRoll diceRoll = ww2t.dice.Roll(2);

    PinTaskCheckResult ptcResult = new PinTaskCheckResult(ww2t, this, diceRoll, number);

    vM.Log("Infantry # " + id + " performs Pin Task Check, original DR of " + ptcResult.originalDR + ", finalDR " + ptcResult.finalDR);
    if (ptcResult.finalDR > GetMorale()) {
      if (isBroken) {
        vM.Log("Infantry # " + id + " pinned to no effect since already broken");
      } else {
        Pin();
        ptcResult.result = PinTaskCheckResult.PINNED;
        vM.Log("Infantry # " + id + " pinned due to PTC");
      }
    } else {
      ptcResult.result = PinTaskCheckResult.PASSED;
      vM.Log("Infantry # " + id + " passed PTC");
    }

    // The sniper probe gets the raw dice sum, not the modified final roll.
    WW2TSniperEvent.Probe(ww2t, owner, diceRoll.sum, location);

    Refresh();
    return ptcResult;
  }

  /// <summary>
  /// Rolls two dice, hands them to the overload, then probes for a sniper with the raw sum.
  /// </summary>
  public MoraleCheckResult MoraleCheck(int number) {
    DiceRoll diceRoll = ww2t.dice.Roll(2);

    MoraleCheckResult mcResult = MoraleCheck(diceRoll, number);

    WW2TSniperEvent.Probe(ww2t, owner, diceRoll.sum, location);

    return mcResult;
  }

  public MoraleCheckResult MoraleCheck(DiceRoll diceRoll, int number) {
    MoraleCheckResult mcResult = new MoraleCheckResult(ww2t, this, diceRoll, number);

    vM.Log("Infantry # " + id + " performs Morale Check +" + number + ", originalDR of " + mcResult.originalDR + ", finalDR " + mcResult.finalDR);
    // A raw 12 forces Casualty Reduction whether or not the unit is already broken; any reduced
    // unit is then broken.
    if (diceRoll.sum == 12) {
      vM.Log("Morale Check with original DR 12 results in CR, reduced Unit becomes broken");
      mcResult.result = MoraleCheckResult.CR;

      Infantry reducedSquad = CasualtyReduction(true);
      if (reducedSquad != null) {
        mcResult.result = MoraleCheckResult.CR_BROKEN;
        reducedSquad.Break();
        mcResult.resultingUnitOfCR = reducedSquad;
      }

    } else if (isBroken) {

      // Broken units compare against brokenMorale instead of GetMorale. Failing reduces the unit,
      // and the reduced unit is marked Desperation Morale rather than broken again.
      if (mcResult.finalDR > brokenMorale) {
        vM.Log("Already broken unit failed Morale Check results in Casualty Reduction, reduced Unit becomes broken");
        Infantry reducedSquad = CasualtyReduction(true);

        mcResult.result = MoraleCheckResult.CR;
        if (reducedSquad != null) {
          mcResult.result = MoraleCheckResult.CR_BROKEN;
          reducedSquad.isDesperationMorale = true;
          reducedSquad.Refresh();
          mcResult.resultingUnitOfCR = reducedSquad;
        }

      } else if (mcResult.finalDR == brokenMorale) {
        Pin();
        mcResult.result = MoraleCheckResult.PINNED;
        vM.Log("Infantry # " + id + " pinned due to MC == Morale");
      } else {
        mcResult.result = MoraleCheckResult.PASSED;
        vM.Log("Infantry # " + id + " passed Morale Check");
      }

    } else {
      // With morale 7, a finalDR of 8 breaks, 7 pins and 6 passes.
      if (mcResult.finalDR > GetMorale()) {
        Break();
        mcResult.result = MoraleCheckResult.BROKEN;
      } else if (mcResult.finalDR == GetMorale()) {
        Pin();
        mcResult.result = MoraleCheckResult.PINNED;
        vM.Log("Infantry # " + id + " pinned due to MC == Morale");
      } else {
        mcResult.result = MoraleCheckResult.PASSED;
        vM.Log("Infantry # " + id + " passed Morale Check");
      }
    }

    Refresh();
    return mcResult;
  }

  /// <summary>
  /// Breaking clears pinned, exhausted and assaulting, sets Desperation Morale, and removes
  /// concealment through the overridable Unconceal.
  /// </summary>
  public virtual void Break() {
    isBroken = true;
    isDesperationMorale = true;
    isPinned = false;
    isExhausted = false;
    isAssaulting = false;

    Unconceal();

    vM.Log("Unit # " + this.id + " breaks");

    Refresh();
  }

  public void DM() {
    isDesperationMorale = true;
    Refresh();
  }

  /// <summary>
  /// Rallying clears broken and Desperation Morale but leaves isPinned as it was.
  /// </summary>
  public void Rally() {
    isBroken = false;
    isDesperationMorale = false;
    Refresh();
  }

  public virtual int GetMorale() {
    return morale;
  }

  public virtual void KillInAction() {
    // The isKIA guard makes repeat calls do nothing, so the unit enters the KIA list once. The log
    // adds firepower-range-morale for an MMC, or morale-leadership DRM for a Leader.
    if (!isKIA) {
      isKIA = true;
      ww2t.scenario.AddUnitToKIA(this);
      ww2t.selection.DeselectCounterOnRemove(this);
      ww2t.scenario.RemoveCounter(this);
      string additionalMessage = string.Empty;
      if (Is(typeof(MMC))) {
        MMC mmcophs = (MMC)this;
        additionalMessage = " " + mmcophs.fp + "-" + mmcophs.range + "-" + mmcophs.morale;
      } else if (Is(typeof(Leader))) {
	Leader lead = (Leader)this;
	additionalMessage = " " + lead.morale + "-" + lead.GetLeadershipDRM();
      }
      vM.Log("Unit #" + id + "(" + GetType().ToString() + additionalMessage + ") killed in action");
    }
  }

  /// <summary>
  /// Same removal and logging as KillInAction, but the unit is not added to the KIA list.
  /// </summary>
  public virtual void RemoveFromPlay() {
    if (!isRemoved) {
      ww2t.selection.DeselectCounterOnRemove(this);
      ww2t.scenario.RemoveCounter(this);
      string additionalMessage = string.Empty;
      if (Is(typeof(MMC))) {
        MMC mmcophs = (MMC)this;
        additionalMessage = " " + mmcophs.fp + "-" + mmcophs.range + "-" + mmcophs.morale;
      } else if (Is(typeof(Leader))) {
	Leader lead = (Leader)this;
	additionalMessage = " " + lead.morale + "-" + lead.GetLeadershipDRM();
      }
      vM.Log("Unit #" + id + "(" + GetType().ToString() + additionalMessage + ") removed from play");
    }
  }

  /// <summary>
  /// Prep fire also clears exhaustion; AdvancingFire sets hasPrepFired as well but leaves
  /// isExhausted unchanged.
  /// </summary>
  public void PrepFire() {
    hasPrepFired = true;
    hasFired = true;
    isExhausted = false;
  }

  public void AdvancingFire() {
    hasPrepFired = true;
    hasFired = true;
  }

  public void FinalFire() {
    hasFinalFired = true;
    hasFired = true;
  }

  public void FirstFire() {
    hasFirstFired = true;
    hasFired = true;
  }

  /// <summary>
  /// The base version returns null; MoraleCheck reads null as no reduced unit and leaves the result
  /// as CR.
  /// </summary>
  public virtual Infantry CasualtyReduction(bool fromCasualtyMC) {
    return null;
  }
}
