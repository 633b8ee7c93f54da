/*
 * Stands in for a real unit: it always reports itself concealed, never a known enemy and never in
 * good order. Losing concealment, failing morale, a KIA result or a casualty-reduction result each
 * logs a message and removes the counter from the scenario, instead of degrading it.
 */
using UnityEngine;

using Newtonsoft.Json;

public class Dummy : Unit
{
    public Dummy()
    {

    }

    public Dummy(string nationality_,
        string owner_,
        int locationID_,
        SetupCondition setupCondition_)
    {
        nationality = nationality_;
        setupCondition = SetupCondition.DEFAULT();
        owner = owner_;
        locationID = locationID_;
        setupCondition = setupCondition_;
    }

    public override void IsInitialized()
    {
        // Both values are set ahead of the base call.
        isConcealed = true;
        morale = 7;

        base.IsInitialized();
    }

    public override bool IsKnownEnemy(Unit toUnit)
    {
        return false;
    }

    public override bool IsInGoodOrder()
    {
        return false;
    }

    public override bool IsConcealed()
    {
        return true;
    }

    public override void SetLocation(Location location_)
    {
        // Control passes to the owner only when the location holds no unit of the other side; the
        // base location update runs in either case.
        if (!location_.ContainsEnemyUnit(ww2t.scenario.GetOtherSide(owner)))
        {
            location_.SetControl(owner, true);
        }

        base.SetLocation(location_);
    }
    
    public override void Unconceal()
    {
        vM.Log("Dummy unit # " + id + " lost concealment and is removed");
        ww2t.scenario.RemoveCounter(this);
    }

    public override void Break()
    {
        vM.Log("Dummy unit # " + id + " failed Morale Check and is removed");
        ww2t.scenario.RemoveCounter(this);

    }

    public override void KillInAction()
    {
        vM.Log("Dummy unit # " + id + " removed due to KIA result");

        ww2t.scenario.RemoveCounter(this);
    }

    public override Infantry CasualtyReduction(bool fromCasualtyMC)
    {
        vM.Log("Dummy unit # " + id + " removed due to CR result");
        ww2t.scenario.RemoveCounter(this);

        // Null because no reduced unit replaces a removed dummy.
        return null;
    }

    public override int GetSorting()
    {
        if (IsConcealed())
        {
            // IsConcealed here always returns true, so a dummy sorts 1000 below the base value.
            // For example, 1500 becomes 500.
            return base.GetSorting() - 1000;
        }
        else
        {
            return base.GetSorting();
        }
    }

}
