/*
 * Base class for carried weapons. It holds the fire stats, the fire-phase flags and the breakdown
 * state, plus the link to the carrying infantry. That link is kept as a serialized flag and ID
 * together with a reference that IsInitialized rebuilds through AssignToInfantry. Recover,
 * transfer and drop keep the ID, the owner, the reference and the infantry's weapon list in step,
 * then call Refresh. Stat getters are virtual so subtypes can change them, and a covered arc is
 * rebuilt at initialization only when the subtype reports one.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.EventSystems;

/// <summary>
/// XmlSerializer needs these entries to read and write subclasses through SupportWeapon-typed
/// members.
/// </summary>
[XmlInclude(typeof(MediumMachineGun))]
[XmlInclude(typeof(HeavyMachineGun))]
[XmlInclude(typeof(Flamethrower))]
[XmlInclude(typeof(DemolitionCharge))]
[XmlInclude(typeof(LightMachineGun))]
public class SupportWeapon : PlayerCounter
{
	public float fp;
	public float range;
	public float pp;

	public bool isPossessed;
	/// <summary>
	/// Counter ID of the carrier, and −1 after a drop. AssignToInfantry turns it back into
	/// isPossessedByInfantry.
	/// </summary>
	public int isPossessedBy;

	public bool hasPrepFired;
	public bool hasFirstFired;
	public bool hasFinalFired;

	public int rateOfFire;

	public int breakdownNumber;
	public bool isMalfunctioned;
	public bool isDismantled;
	public bool isDestroyed;

	public int repairNumber;
	public int removalNumber;

	public string variant;

	public bool hasMoved;
	public bool sprayingFire; 

	public SWCoveredArc coveredArc;

	[XmlIgnore]
	public Infantry isPossessedByInfantry;

	public SupportWeapon(){
	}
    
	public override void IsInitialized(){
        base.IsInitialized();
        AssignToInfantry();

		if(HasCoveredArc()){
			coveredArc.Initialize(ww2t, this);
		}
    }

	public void AssignToInfantry(){
		if (isPossessed){
			// The carrier counter must already be loaded and must be Infantry, or the cast fails.
			isPossessedByInfantry = (Infantry) ww2t.GetCounterByID(isPossessedBy);
            isPossessedByInfantry.AddSupportWeapon(this);
		}
	}

	public void RecoverByInfantry(Infantry infantry)
    {
		isPossessed = true;
		owner = infantry.owner;
		isPossessedBy = infantry.id;
        isPossessedByInfantry = infantry;
        isPossessedByInfantry.AddSupportWeapon(this);
        Refresh();
    }

	/// <summary>
	/// Needs a carrier reference. Destroy calls this only when isPossessed is set.
	/// </summary>
	public void DropFromInfantry(){
        isPossessedByInfantry.RemoveSupportWeapon(this);

        isPossessed = false;
        isPossessedBy = -1;
        isPossessedByInfantry = null;
        Refresh();
    }


    public virtual bool HasCoveredArc()
	{
        return false;   
    }

    public virtual bool HasFirepower(){
        return false;
    }

	/// <summary>
	/// Unlike RecoverByInfantry, this first detaches the weapon from any previous carrier, so it is
	/// never listed by two infantry.
	/// </summary>
	public void TransferFromInfantryToInfantry(Infantry infantry){
		isPossessed = true;

		if(isPossessedByInfantry != null){
			isPossessedByInfantry.RemoveSupportWeapon(this);
		}

		isPossessedBy = infantry.id;
		owner = infantry.owner;
        isPossessedByInfantry = infantry;
        isPossessedByInfantry.AddSupportWeapon(this);
        Refresh();
    }

    /// <summary>
    /// Only the dictionary keys are used, in the dictionary's enumeration order.
    /// </summary>
    public void SetSWCoveredArc(Dictionary<Location, FireAttackTargetLocation> coveredLocations){
		List<Location> actLocations = new List<Location>();
		foreach(KeyValuePair<Location, FireAttackTargetLocation> actEntry in coveredLocations){
			actLocations.Add(actEntry.Key);
		}

		coveredArc = new SWCoveredArc(actLocations, this, ww2t);
        Refresh();
    }

	public void RemoveSWCoveredArc(){
		// The view gets the arc object to hide before the reference is cleared.
		ww2t.game.vM.Display("HideCoveredArc", new System.Object[] { coveredArc });
		coveredArc = null;
		Refresh();
    }


	public virtual float GetFP(){
		return this.fp;
	}

	public virtual float GetRange(){
		return this.range;
	}

	public virtual float GetPP(){
		if (isDismantled){
			// Example: a pp of 5 when dismantled gives ceil(2.5) = 3.
			return Mathf.Ceil(pp / 2f);
		}else{
			return pp;
		}
	}

	/// <summary>
	/// Drops the weapon first so the carrier's list no longer holds it, then flags it, notifies the
	/// scenario, clears the selection and removes the counter.
	/// </summary>
	public void Destroy(){
		if (isPossessed){
			DropFromInfantry();
		}
		isDestroyed = true;
		ww2t.scenario.SupportWeaponDestroy(this);
		ww2t.selection.DeselectCounterOnRemove(this);
		ww2t.scenario.RemoveCounter(this);
	}


    public override int GetSorting(){
        if (isPossessed && isPossessedByInfantry != null && isPossessedByInfantry.IsConcealed()){
            // Lowered by 3000 while carried by concealed infantry.
            return base.GetSorting() - 3000;
        }else
        {
            return base.GetSorting();
        }
    }

	public void Repair()
    {
        isMalfunctioned = false;
        Refresh();
    }

    /// <summary>
    /// Shows an event naming the weapon type, the owner's nationality and the counter ID before
    /// setting the flag. Repair only clears the flag.
    /// </summary>
    public virtual void Malfunction()
    {
        ViewEvent event_ = new ViewEvent(this.location);
        event_.AddLine();
        event_.AddValue(this.GetType().ToString() + " malfunctioned ");
        event_.AddValue(this.ww2t.scenario.GetNationalityBySide(this.owner), Color.blue);
        event_.AddLine();
        event_.AddValue("# " + this.id);
        event_.AddLine();
        this.vM.Display("ShowEvent", new object[] { event_ });

        this.isMalfunctioned = true;
        this.Refresh();
    }

    public void DebugPrint(){
    }
}
