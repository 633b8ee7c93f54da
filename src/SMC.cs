/*
 * Models a single-man counter that uses only the road bonus beyond its own MF when moving, because
 * it has no leader bonuses. A wound roll on one die, plus 1 if already wounded, kills the unit
 * above 4 and otherwise leaves it wounded. A wound lowers morale by 1 and portage capacity from 1
 * to 0.
 */
using System.Xml.Serialization;
using UnityEngine;

[XmlInclude (typeof(Leader))] 
public class SMC : Infantry {
	public bool isWounded;

	public SMC()
		: base() {
	}

	public override void IsInitialized() {
		base.IsInitialized();
	}

    public override void Move(float mfCost, Location targetLocation) {
		mfRoadBonus = mfRoadBonusWouldBe;
		ppMalus = ppMalusWouldBe;
		// Compute proportional expenditure of MF
		float remainingMFCost = mfCost - (mf - ppMalus);
		if (remainingMFCost > 0) {
			mf -= (mfCost - remainingMFCost);
			// ... and finally road bonus
			if (mfRoadBonus >= remainingMFCost) {
				mfRoadBonus -= remainingMFCost;
				mfRoadBonusSpent += remainingMFCost;
			}
			else {
				remainingMFCost -= mfRoadBonus;
				mfRoadBonusSpent += mfRoadBonus;
				mfRoadBonus = 0;
			}
			mfRoadBonusWouldBe = mfRoadBonus;
		}
		else {
			mf -= mfCost;
		}
		base.Move(mfCost, targetLocation);
	}

	public Infantry Wound() {
		Unconceal();
		int dr = ww2t.dice.Roll(1).sum;
		int finalDR = dr;
		// Example: an unwounded SMC rolling 4 is wounded, while a wounded one rolling 4 reaches 5
		// and is eliminated.
		if (isWounded) {
			finalDR += 1;
		}
		vM.Log("SMC #" + id + " is wounded with original/final DR " + dr + "/" + finalDR);
		if (finalDR > 4) {
			KillInAction();
			return null;
		}
		else {
			if (isWounded) {
				vM.Log("SMC #" + id + " was wounded already, nothing happens");
			}
			else {
				isWounded = true;
				vM.Log("SMC #" + id + " becomes wounded");
			}
			return this;
		}
	}

    public override Infantry CasualtyReduction(bool fromCasualtyMC) {
        return Wound();        
    }

	public override int GetMorale() {
		if (isWounded) {
			return morale - 1;
		}
		else {
			return morale;
		}
	}

	public override int GetSizeNumber() {
		return 1;
	}

	public override int GetSorting() {
		if (IsConcealed()) {
			return base.GetSorting() - 4000;
		}
		else {
			return base.GetSorting();
		}
	}

	public override float GetIPC() {
		if (isWounded)
			return 0;
		else
			return 1;
	}

	public override float GetPPMFMalus() {
		float res = 0;
		res = pp;
		float ipc = GetIPC();
		if (isExhausted) {
			ipc -= 1;
		}
		// Above 2 portage points the whole MF is returned as the malus; otherwise pp less capacity
		// applies, so pp 1 gives 0 unwounded and 1 when wounded.
		if (pp > 2

			)
			return mf;
		res = Mathf.Max(res - ipc, 0);
		return res;
	}

	public override float GetMFWithWouldBeBonuses() {
		return mf + mfRoadBonusWouldBe - ppMalusWouldBe;
	}
}
