/*
 * Forms the shared base for multi-man and single-man infantry, covered for XML serialisation
 * through XmlInclude. It tracks the carried support weapons and the running portage total pp.
 * Movement, rout and low crawl carry the weapons to the new location. The weapon list is not
 * serialised and is rebuilt empty in IsInitialized, with pp reset to 0, so weapons must be
 * re-added through AddSupportWeapon. The ids of used weapons are serialised.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;



[XmlInclude (typeof(MMC))] 
[XmlInclude (typeof(SMC))] 
public class Infantry : Unit {	
	public bool hasLostInherentFirepower;
	public List<int> supportWeaponsUsed;
    
	[XmlIgnore()] public List < SupportWeapon > supportWeapons;

	public float pp;
	public float ppMalus;
	[XmlIgnore()] public float ppMalusWouldBe;

	public Infantry()
		: base() {
	}

	public override void ResetMovement() {
		// Both the committed and the previewed malus are cleared before the base reset.
		ppMalus = 0;
		ppMalusWouldBe = 0;
		base.ResetMovement();
	}

	public override void IsInitialized() {
		base.IsInitialized();
		pp = 0;
		supportWeapons = new List<SupportWeapon>();
		if (supportWeaponsUsed == null) {
			supportWeaponsUsed = new List<int>();
		}
	}

	public override void Remove() {
		base.Remove();
    }

    public override void Move(float mfCost, Location targetLocation) {
		base.Move(mfCost, targetLocation);
		foreach (SupportWeapon sw in supportWeapons) {
			// Only a normal move marks the weapons as moved; rout and low crawl below only
			// relocate them.
			sw.hasMoved = true;
			sw.SetLocation(targetLocation);
		}
	}

	public override void Rout(float mfCost, Location location_) {
		base.Rout(mfCost, location_);
		foreach (SupportWeapon sw in supportWeapons) {
			sw.SetLocation(location_);
		}
	}

	public override void LowCrawl(float mfCost, Location location_) {
		base.LowCrawl(mfCost, location_);
		foreach (SupportWeapon sw in supportWeapons) {
			sw.SetLocation(location_);
		}
	}

    public override void Break() {
        isTemporarilyImmobilized = false;
        base.Break();
    }

    /// <summary>
    /// pp must stay in step with the list, so every add is paired with a RemoveSupportWeapon that
    /// subtracts the same GetPP value.
    /// </summary>
    public void AddSupportWeapon(SupportWeapon sw) {
		supportWeapons.Add(sw);
		pp += sw.GetPP();
	}

	public void RemoveSupportWeapon(SupportWeapon sw) {
		supportWeapons.Remove(sw);
		pp -= sw.GetPP();
	}

	// Function to get support weapons that are still functional
	public List<SupportWeapon> GetFunctioningSupportWeapons() {
		List<SupportWeapon> sws = new List<SupportWeapon>();
		foreach (SupportWeapon sw in supportWeapons) {
			if (!sw.isDestroyed && sw.HasFirepower()) {
				sws.Add(sw);
			}
		}
		return sws;
	}

	public override void KillInAction() {
		// The weapons are dropped from an array snapshot before the base kill, because dropping
		// can alter the list being walked.
		foreach (SupportWeapon sw in supportWeapons.ToArray()) {
			sw.DropFromInfantry();
		}
		base.KillInAction();
	}

	public override void RemoveFromPlay() {
		// Unlike KillInAction, which drops the weapons, this removes them from the scenario
		// together with their carrier.
		foreach (SupportWeapon sw in supportWeapons.ToArray()) {
			ww2t.selection.DeselectCounterOnRemove(sw);
			ww2t.scenario.RemoveCounter(sw);
		}
		base.RemoveFromPlay();
	}

	public void LoseInherentFirepower() {
		hasLostInherentFirepower = true;
		vM.Log("Infantry # " + id + " lost inherent Firepower for the remainder of the turn");
	}

	public void UseSupportWeapon(SupportWeapon sw) {
		// Each weapon id is recorded once, and Refresh runs only on first use.
		if (!supportWeaponsUsed.Contains(sw.id)) {
			supportWeaponsUsed.Add(sw.id);
            Refresh();
		}
	}

    public virtual float GetIPC() {
        return 0;
    }

    /// <summary>
    /// Portage points above the inherent capacity become an MF penalty, and exhaustion lowers that
    /// capacity by 1. Example: a squad (IPC 3) with pp 4 gets 1, or 2 when exhausted; a half squad
    /// (IPC 2) with pp 1 gets max(-1, 0) = 0.
    /// </summary>
    public virtual float GetPPMFMalus() {
        float res = 0;
        res = pp;
        float ipc = GetIPC();
        if (isExhausted) {
            ipc--;
        }
        res = Mathf.Max(res - ipc, 0);
        return res;
    }

    public override void Refresh() {
       base.Refresh();
        // The list is null until IsInitialized runs, so the check covers a refresh before
        // initialisation.
        if (supportWeapons != null) {
            foreach (SupportWeapon sw in supportWeapons) {
                sw.Refresh();
            }
        }
    }
}
