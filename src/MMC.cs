/*
 * Models a multi-man counter holding fire values and leader-granted movement bonuses. Move first
 * commits the previewed would-be values, then spends cost in a fixed order: own MF less the
 * portage malus, then the portage leader bonus, the MF leader bonus and finally the road bonus. It
 * writes the leftover bonuses back as the new would-be values. ResetMovement clears the leader
 * bonuses and smoke MF before the base reset. SetLocation may take control of the new location
 * before moving there.
 */
using UnityEngine;
using System.Xml.Serialization;




[XmlInclude (typeof(HalfSquad))] 
[XmlInclude (typeof(Squad))] 
public class MMC : Infantry {
	public string clazz;
    public string variant;
	public float fp;
	public float range;
	public bool assaultFire;
	public bool sprayingFire;
	public float elr;
	public int smokePlacementExponent;
	public float smokePlacedMF;

	public float mfLeaderBonus;
	public float mfLeaderBonusSpent;
	public float ppLeaderBonus;
	public float ppLeaderBonusSpent;
	public int bpv;

	/// <summary>
	/// These preview values are not serialised.
	/// </summary>
	[XmlIgnore()] public float mfLeaderBonusWouldBe;
	[XmlIgnore()] public float ppLeaderBonusWouldBe;

	public MMC()
		: base() {
	}

	public static string CLAZZ_ELITE = "E";

	public override void ResetMovement() {
		mfLeaderBonus = 0;
		mfLeaderBonusSpent = 0;
		ppLeaderBonus = 0;
		ppLeaderBonusSpent = 0;
		smokePlacedMF = 0;
		base.ResetMovement();
	}

	public override void Move(float mfCost, Location targetLocation) {
		mfRoadBonus = mfRoadBonusWouldBe;
		mfLeaderBonus = mfLeaderBonusWouldBe;
		ppLeaderBonus = ppLeaderBonusWouldBe;
		ppMalus = ppMalusWouldBe;
		// Compute proportional expenditure of MF
		float remainingMFCost = mfCost - (mf - ppMalus);
		if (remainingMFCost > 0) {
			mf -= mfCost - remainingMFCost;
			// Subtract PP Leader Bonus first, proportionally (to total MF)
			if (ppLeaderBonus >= remainingMFCost) {
				ppLeaderBonus -= remainingMFCost;
				ppLeaderBonusSpent += remainingMFCost;
			}
			else {
				remainingMFCost -= ppLeaderBonus;
				ppLeaderBonusSpent += ppLeaderBonus;
				ppLeaderBonus = 0;
				// Subtract the regular MF Leader Bonus, proportionally (to total MF)...
				if (remainingMFCost > 0) {
					if (mfLeaderBonus >= remainingMFCost) {
						mfLeaderBonus -= remainingMFCost;
						mfLeaderBonusSpent += remainingMFCost;
					}
					else {
						remainingMFCost -= mfLeaderBonus;
						mfLeaderBonusSpent += mfLeaderBonus;
						mfLeaderBonus = 0;
						// ... and finally road bonus
						if (remainingMFCost > 0) {
							if (mfRoadBonus >= remainingMFCost) {
								mfRoadBonus -= remainingMFCost;
								mfRoadBonusSpent += remainingMFCost;
							}
							else {
								remainingMFCost -= mfRoadBonus;
								mfRoadBonusSpent += mfRoadBonus;
								mfRoadBonus = 0;
							}
						}
					} 
				}
			}
			// The previews are resynced to the remaining bonuses, so the next preview starts from
			// what is left.
			mfRoadBonusWouldBe = mfRoadBonus;
			mfLeaderBonusWouldBe = mfLeaderBonus;
			ppLeaderBonusWouldBe = ppLeaderBonus;
		} 
		else {
			// The cost fits within mf - ppMalus, so no bonus is touched.
			mf -= mfCost;
		}
		base.Move(mfCost, targetLocation);
	}
    
    public override void KillInAction() {
        base.KillInAction();
	}

	/// <summary>
	/// Projects the MF available if the previewed bonuses and malus were committed.
	/// </summary>
	public override float GetMFWithWouldBeBonuses() {
		return mf + mfRoadBonusWouldBe + mfLeaderBonusWouldBe - ppMalusWouldBe + ppLeaderBonusWouldBe;
	}

	public override void SetLocation(Location location_) {
		// Control is claimed only by a unit in good order, and only when ContainsEnemyUnit reports
		// none for the side GetOtherSide returns.
		if (IsInGoodOrder() && !location_.ContainsEnemyUnit(ww2t.scenario.GetOtherSide(owner))) {
			location_.SetControl(owner, false);
		}
		base.SetLocation(location_);
	}

	/// <summary>
	/// The move happens first, and then the MF cost is recorded; ResetMovement clears the recorded
	/// value.
	/// </summary>
	public void PlaceSmokeGrenade(float mf, Location targetLocation) {
		Move(mf, targetLocation);
		smokePlacedMF = mf;
	}

	public override void IsInitialized() {
		base.IsInitialized();
	}
}
