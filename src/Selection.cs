/*
 * Records, separately for the attacker and the defender, which hexes, locations, hex sides, hex
 * vertices, setup areas and player counters are selected. Command_ methods take string arguments,
 * parse them and look up the map or scenario object. They send the engine actor and the attacker
 * to one container and the defender to the other, then call private helpers. Each helper updates
 * the container lists and calls Select or Deselect on the object itself, so the two stay in step.
 * Selecting a location also selects its hex, and deselecting a hex's last location drops the hex
 * with its selected sides and vertices. IsInitialized creates the containers and must run before
 * any other member is used.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

using Newtonsoft.Json;

/// <summary>
/// Keeps track of the hexes, locations, hex sides, hex vertices, setup areas
/// and player counters selected by each actor (Attacker, Defender)
/// </summary>
public class Selection : AbstractFact
{
    /// <summary>
    /// Holds the selections of both the attacker and the engine actor; every actor check below
    /// routes ACTOR_ENGINE here.
    /// </summary>
    private SelectionContainer attacker;
    private SelectionContainer defender;
    public static string SELECT = "Select";
    public static string DESELECT = "Deselect";

    /// <summary>
    /// Containers are created in IsInitialized, not here.
    /// </summary>
    public Selection(WW2T ww2t)
    {

    }
    public override void IsInitialized()
    {
        base.IsInitialized();

        priority = 10;

        attacker = new SelectionContainer();
        defender = new SelectionContainer();
    }
    /// <summary>
    /// Empties both containers without calling Deselect on any object, unlike DeselectAll, which
    /// goes through the Deselect helpers.
    /// </summary>
    public void Clear()
    {
        attacker.Clear();
        defender.Clear();
    }
    /// <summary>
    /// Each object is deselected through the helpers. Hex sides and vertices are removed only when
    /// the hex they belong to is deselected as its last location goes.
    /// </summary>
    public void DeselectAll()
    {
        DeselectAllPlayerCounters(ww2t.scenario.attacker);
        DeselectAllPlayerCounters(ww2t.scenario.defender);

        DeselectAllLocations(ww2t.scenario.attacker);
        DeselectAllLocations(ww2t.scenario.defender);
        DeselectAllSetupAreas(ww2t.scenario.attacker);
        DeselectAllSetupAreas(ww2t.scenario.defender);
    }

    /// <summary>
    /// The engine actor clears the attacker container, because it shares that container.
    /// </summary>
    public void Command_DeselectAll(string actor)
    {
        DeselectAllPlayerCounters(actor);
        DeselectAllLocations(actor);
        DeselectAllSetupAreas(actor);
    }
    /// <summary>
    /// int.Parse throws on non-numeric coordinates. An unknown hex, or an actor that is neither
    /// engine nor a side, is ignored. Selecting a hex means selecting its location, which replaces
    /// the side's previous location selection.
    /// </summary>
    public void Command_SelectHex(string actor, string x_, string y_)
    {
        int x = int.Parse(x_);
        int y = int.Parse(y_);

        Hex h = ww2t.map.GetHex(x, y);

        if (h != null)
        {
            Location l = h.GetLocation();
            if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
            {
                SelectLocation(actor, attacker, l.id);
            }
            else if (actor == ww2t.scenario.defender)
            {
                SelectLocation(actor, defender, l.id) ;
            }
        }     
    }
    /// <summary>
    /// Like Command_SelectHex, but toggles the hex's location without clearing the other selected
    /// locations.
    /// </summary>
    public void Command_SelectHexAdd(string actor, string x_, string y_)
    {
        int x = int.Parse(x_);
        int y = int.Parse(y_);

        Hex h = ww2t.map.GetHex(x, y);

        if (h != null)
        {
            Location l = h.GetLocation();
            if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
            {
                SelectLocationAdd(actor, attacker, l.id);
            }
            else if (actor == ww2t.scenario.defender)
            {
                SelectLocationAdd(actor, defender, l.id);
            }
        }
    }
    /// <summary>
    /// The direction string is parsed as an int and cast to Direction. The selection is ignored
    /// when either the hex or the side in that direction is missing; otherwise the new side
    /// replaces any sides already selected.
    /// </summary>
    public void Command_SelectHexSide(string actor, string x_, string y_, string direction_)
    {
        int x = int.Parse(x_);
        int y = int.Parse(y_);
        Hex h = ww2t.map.GetHex(x, y);
        Direction direction = (Direction)int.Parse(direction_);
        // The hex is checked first so that no side lookup is made on a missing hex.
        HexSide hS = h != null ? h.GetHexSideByDirection(direction) : null;

        if (h != null && hS != null)
        {
            if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
            {
                SelectHexSide(actor, attacker, hS);
            }
            else if (actor == ww2t.scenario.defender)
            {
                SelectHexSide(actor, defender, hS);
            }
        }
    }
    /// <summary>
    /// Toggles one hex side while keeping the others selected.
    /// </summary>
    public void Command_SelectHexSideAdd(string actor, string x_, string y_, string direction_)
    {
        int x = int.Parse(x_);
        int y = int.Parse(y_);
        Hex h = ww2t.map.GetHex(x, y);
        Direction direction = (Direction)int.Parse(direction_);
        HexSide hS = h != null ? h.GetHexSideByDirection(direction) : null;

        if (h != null && hS != null)
        {
            if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
            {
                SelectHexSideAdd(actor, attacker, hS);
            }
            else if (actor == ww2t.scenario.defender)
            {
                SelectHexSideAdd(actor, defender, hS);
            }
        }
    }
    /// <summary>
    /// The vertex is looked up by the enum value cast back to an int index. The new vertex replaces
    /// any vertices already selected.
    /// </summary>
    public void Command_SelectHexVertex(string actor, string x_, string y_, string direction_)
    {
        int x = int.Parse(x_);
        int y = int.Parse(y_);
        Hex h = ww2t.map.GetHex(x, y);
        VertexDirection direction = (VertexDirection)int.Parse(direction_);
        HexVertex hV = h != null ? h.GetHexVertexByIndex((int)direction) : null;

        if (h != null && hV != null)
        {
            if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
            {
                SelectHexVertex(actor, attacker, hV);
            }
            else if (actor == ww2t.scenario.defender)
            {
                SelectHexVertex(actor, defender, hV);
            }
        }
    }
    /// <summary>
    /// Toggles one vertex while keeping the others selected.
    /// </summary>
    public void Command_SelectHexVertexAdd(string actor, string x_, string y_, string direction_)
    {
        int x = int.Parse(x_);
        int y = int.Parse(y_);
        Hex h = ww2t.map.GetHex(x, y);
        VertexDirection direction = (VertexDirection)int.Parse(direction_);
        HexVertex hV = h != null ? h.GetHexVertexByIndex((int)direction) : null;

        if (h != null && hV != null)
        {
            if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
            {
                SelectHexVertexAdd(actor, attacker, hV);
            }
            else if (actor == ww2t.scenario.defender)
            {
                SelectHexVertexAdd(actor, defender, hV);
            }
        }
    }
    /// <summary>
    /// Selects by location id and replaces the current location selection, with the hex of the
    /// location selected alongside it.
    /// </summary>
    public void Command_SelectLocation(string actor, string locationID_)
    {
        int locationID = int.Parse(locationID_);
        Location l = ww2t.map.GetLocationByID(locationID);

        if (l != null)
        {
            if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
            {
                SelectLocation(actor, attacker, l.id);
            }
            else if (actor == ww2t.scenario.defender)
            {
                SelectLocation(actor, defender, l.id);
            }
        }
    }

    /// <summary>
    /// The explicit cast throws if the id belongs to a counter that is not a SetupArea. Selecting
    /// the area that is already selected clears it instead.
    /// </summary>
    public void Command_SelectSetupArea(string actor, string setupAreaID_)
    {
        int setupAreaID = int.Parse(setupAreaID_);
        SetupArea sA = (SetupArea)ww2t.scenario.GetCounterByID(setupAreaID);
        if (sA != null)
        {
            if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
            {
                SelectSetupArea(actor, attacker, sA);
            }
            else if (actor == ww2t.scenario.defender)
            {
                SelectSetupArea(actor, defender, sA);
            }
        }
    }

    /// <summary>
    /// Toggles the location: it is deselected if already in the side's list, and added otherwise.
    /// </summary>
    public void Command_SelectLocationAdd(string actor, string locationID_)
    {
        int locationID = int.Parse(locationID_);
        Location l = ww2t.map.GetLocationByID(locationID);
        
        if (l != null)
        {
            if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
            {
                SelectLocationAdd(actor, attacker, locationID);
            }
            else if (actor == ww2t.scenario.defender)
            {
                SelectLocationAdd(actor, defender, locationID);
            }
        }
    }

    // Toggle: New Select Deselects all for the Actor and then selects all new Selection.
    //          If the Selection is identical with the previous Selection it
    //          results in deselecting all.
    public void Command_SelectPlayerCountersNew(string actor, string x_, string y_)
    {
        int x = int.Parse(x_);
        int y = int.Parse(y_);
        Hex h = ww2t.map.GetHex(x, y);
        if (h != null)
        {
            List<PlayerCounter> playerCountersInHex = h.GetPlayerCounters();

            if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
            {
                // The inspection view is updated only for the actor shown in the GUI; engine
                // commands change selection silently.
                if (actor == ww2t.guiActor)
                {
                    ww2t.inspection.InspectPlayerCountersNew(h);
                }

                // Compares the whole current selection with the hex's counters. Selected {A,B}
                // with hex {B,A} counts as identical and only clears. Hex {A,B,C} clears and then
                // selects all three. Both branches clear first.
                if (CountersIdentical(attacker.playerCounters, playerCountersInHex))
                {
                    DeselectAllPlayerCounters(actor);
                }
                else
                {
                    // Deselect all Player Counters first
                    DeselectAllPlayerCounters(actor);

                    SelectPlayerCountersNew(actor, playerCountersInHex, attacker);
                }
                return;
            }
            else if (actor == ww2t.scenario.defender)
            {
                if (actor == ww2t.guiActor)
                {
                    ww2t.inspection.InspectPlayerCountersNew(h);
                }

                if (CountersIdentical(defender.playerCounters, playerCountersInHex))
                {         
                    DeselectAllPlayerCounters(actor);
                }
                else
                {
                    // Deselect all Player Counters first
                    DeselectAllPlayerCounters(actor);

                    SelectPlayerCountersNew(actor, playerCountersInHex, defender);
                }
                return;
            }
        }
    }

    // Toggle: Add without deseletion
    public void Command_SelectPlayerCountersAdd(string actor, string x_, string y_)
    {
        int x = int.Parse(x_);
        int y = int.Parse(y_);
        Hex h = ww2t.map.GetHex(x, y);
        if (h != null)
        {
            if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
            {
                if (actor == ww2t.guiActor)
                {
                    ww2t.inspection.InspectPlayerCountersAdd(h);
                }
                SelectPlayerCountersAdd(actor, h.GetPlayerCounters(), attacker);
            }
            else if (actor == ww2t.scenario.defender)
            {
                if (actor == ww2t.guiActor)
                {
                    ww2t.inspection.InspectPlayerCountersAdd(h);
                }
                SelectPlayerCountersAdd(actor, h.GetPlayerCounters(), defender);
            }

        }
    }

    /// <summary>
    /// Toggles one counter found by id. The cast throws if the id belongs to a non-PlayerCounter
    /// counter.
    /// </summary>
    public void Command_SelectCounter (string actor, string id_)
    {
        int id = int.Parse(id_);
        PlayerCounter selectedPlayerCounter = (PlayerCounter)ww2t.scenario.GetCounterByID(id);

        if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
        {
            SelectCounter(actor, selectedPlayerCounter, attacker);
        }
        else if (actor == ww2t.scenario.defender)
        {
            SelectCounter(actor, selectedPlayerCounter, defender);
        }
    }

    /// <summary>
    /// Iterates over a copy, because DeselectCounterInternal removes from the list being looped
    /// over. Any actor that is not engine or attacker, even an unknown one, falls to the defender
    /// here.
    /// </summary>
    public void DeselectAllPlayerCounters(string actor)
    {
        if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
        {
            foreach (PlayerCounter pC in attacker.playerCounters.ToArray())
            {
                DeselectCounterInternal(actor, pC, attacker);
            }
        }
        else
        {
            foreach (PlayerCounter pC in defender.playerCounters.ToArray())
            {
                DeselectCounterInternal(actor, pC, defender);
            }
        }
       
    }
    
    /// <summary>
    /// Unlike DeselectAllPlayerCounters, an actor matching no side does nothing.
    /// </summary>
    public void DeselectAllLocations(string actor)
    {
        if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
        {
            foreach (Location l in attacker.locations.ToArray())
            {
                DeselectLocationInternal(actor, l, attacker);
            }
        }
        else if (actor == ww2t.scenario.defender) 
        {
            foreach (Location l in defender.locations.ToArray())
            {
                DeselectLocationInternal(actor, l, defender);
            }
        }
    }

    public void DeselectAllSetupAreas(string actor)
    {
        if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
        {
            foreach (SetupArea sA in attacker.setupAreas.ToArray())
            {
                DeselectSetupAreaInternal(actor, sA, attacker);
            }
        }
        else if (actor == ww2t.scenario.defender)
        {
            foreach (SetupArea sA in defender.setupAreas.ToArray())
            {
                DeselectSetupAreaInternal(actor, sA, defender);
            }
        }

    }

    /// <summary>
    /// No duplicate check here; callers test container.hexes first.
    /// </summary>
    private void SelectHex(string actor, SelectionContainer container, Hex selectedHex)
    {
        container.hexes.Add(selectedHex);

        if (actor == ww2t.guiActor)
        {
            ww2t.inspection.InspectHex(selectedHex);
        }

        selectedHex.Select(actor);

    }

    /// <summary>
    /// A hex that is not selected is ignored. The hex's own selected sides and vertices are
    /// released before the hex itself is deselected and removed.
    /// </summary>
    private void DeselectHex(string actor, SelectionContainer container, Hex selectedHex)
    {
        if (container.hexes.Contains(selectedHex))
        {
            if (actor == ww2t.guiActor)
            {
                ww2t.inspection.InspectHex(selectedHex);
            }

            DeselectHexSides(actor, container, selectedHex);
            DeselectHexVertices(actor, container, selectedHex);

            selectedHex.Deselect(actor);
            container.hexes.Remove(selectedHex);
        }
    }

    /// <summary>
    /// Only sides that belong to this hex and are in the container are touched.
    /// </summary>
    private void DeselectHexSides(string actor, SelectionContainer container, Hex h)
    {
         foreach (HexSide hS in h.hexSides)
        {
            if (container.hexSides.Contains(hS))
            {
                DeselectHexSideInternal(actor, hS, container);
            }
        }
    }

    private void DeselectHexVertices(string actor, SelectionContainer container, Hex h)
    {
        foreach (HexVertex hV in h.GetHexVertices())
        {
            if (container.hexVertices.Contains(hV))
            {
                DeselectHexVertexInternal(actor, hV, container);
            }
        }
    }

    /// <summary>
    /// Iterates over a copy because each call removes the area from container.setupAreas.
    /// </summary>
    private void DeselectSetupAreas(string actor, SelectionContainer container) 
    {
        foreach (SetupArea sA in container.setupAreas.ToArray())
        {
            DeselectSetupAreaInternal(actor, sA, container);
        }
    }

    /// <summary>
    /// Replaces the selection: every current location is deselected first, which can also drop
    /// hexes. If the id is unknown, the old selection is already gone and only an error is logged.
    /// Reselecting the same location deselects it and then selects it again.
    /// </summary>
    private void SelectLocation (string actor, SelectionContainer container, int locationID)
    {
        foreach (Location l in container.locations.ToArray())
        {
            DeselectLocationInternal(actor, l, container);
        }
        Location newLocation = ww2t.map.GetLocationByID(locationID);
        if (newLocation != null)
        {
            SelectLocationInternal(actor, newLocation, container);
        }
        else {
            vM.Log("No Location found with #: " + locationID, Game.LOG_TYPE_ERROR);
        }
    }

    /// <summary>
    /// Keeps at most one area from this path. An area that was already selected ends up cleared,
    /// along with the rest; otherwise the old areas are dropped and the new one is selected.
    /// </summary>
    private void SelectSetupArea(string actor, SelectionContainer container, SetupArea sA)
    {
        bool sAAlreadySelected = false;
        if (container.setupAreas.Contains(sA)) {
            sAAlreadySelected = true;
        }
        
        foreach (SetupArea s in container.setupAreas.ToArray())
        {
            DeselectSetupAreaInternal(actor, s, container);
        }

        if (!sAAlreadySelected)
        {
            SelectSetupAreaInternal(actor, sA, container);
        }
    }

    /// <summary>
    /// Toggle variant: other selected locations stay untouched.
    /// </summary>
    private void SelectLocationAdd(string actor, SelectionContainer container, int locationID)
    {
        Location l = ww2t.map.GetLocationByID(locationID);
        if (l != null) {
            if (container.locations.Contains(l))
            {
                DeselectLocationInternal(actor, l, container);
            }
            else
            {
                SelectLocationInternal(actor, l, container);
            }
        } else {
            vM.Log("No Location found with #: " + locationID, Game.LOG_TYPE_ERROR);
        }
    }

    /// <summary>
    /// Adding a location also adds its hex if absent, so every selected location's hex is in
    /// container.hexes.
    /// </summary>
    private void SelectLocationInternal(string actor, Location l, SelectionContainer container)
    {
        if (container.locations.Contains(l))
        {
            vM.Log("Location already selected", Game.LOG_TYPE_ERROR);
        } else {
            container.locations.Add(l);
            l.Select(actor);

            if (!container.hexes.Contains(l.hex))
            {
                SelectHex(actor, container, l.hex);
            }
        }
    }

    private void SelectSetupAreaInternal(string actor, SetupArea sA, SelectionContainer container)
    {
        if (container.setupAreas.Contains(sA))
        {
            vM.Log("SetupArea already selected", Game.LOG_TYPE_ERROR);
        } else {
            container.setupAreas.Add(sA);
            sA.Select(actor);
        }
    }

    private void DeselectLocationInternal(string actor, Location l, SelectionContainer container)
    {
        if (!container.locations.Contains(l))
        {
            vM.Log("Location was not selected", Game.LOG_TYPE_ERROR);
        }
        else
        {
            // First deselect Location so the OnExhaust PlayerCounter Redraws
            // are not performed again and again for each Player Counter in exhaustedPlayerCounters
            l.Deselect(actor);
            // Second remove location from container to stop Redraws as they check
            // c.IsSelected() which in turn check attacker.locations.Contains(hex.GetLocation()
            container.locations.Remove(l);

            // True means another location in the same hex is still selected, so the hex stays. For
            // a hex with two selected locations, deselecting one keeps the hex, and deselecting
            // the second drops it with its sides and vertices.
            bool deselectHex = false;
            foreach (Location l_ in l.hex.locations)
            {
                if (container.locations.Contains(l_))
                {
                    deselectHex = true;
                    break;
                }
            }

            if (!deselectHex)
            {
                DeselectHex(actor, container, l.hex);
            }
        }
    }

    /// <summary>
    /// Silently does nothing when the area is not selected, unlike the location, side and vertex
    /// variants, which log an error.
    /// </summary>
    private void DeselectSetupAreaInternal(string actor, SetupArea sA, SelectionContainer container)
    {
        if (container.setupAreas.Contains(sA))
        {
            sA.Deselect(actor);
            container.setupAreas.Remove(sA);
        }
    }

    /// <summary>
    /// Single-select: all current sides are dropped first, so reselecting the same side ends with
    /// it selected again.
    /// </summary>
    private void SelectHexSide(string actor, SelectionContainer container, HexSide hS)
    {
        foreach (HexSide hs in container.hexSides.ToArray())
        {
            DeselectHexSideInternal(actor, hs, container);
        }
        SelectHexSideInternal(actor, hS, container);
    }

    /// <summary>
    /// Toggle without clearing other selected sides.
    /// </summary>
    private void SelectHexSideAdd(string actor, SelectionContainer container, HexSide hS)
    {
        if (container.hexSides.Contains(hS))
        {
            DeselectHexSideInternal(actor, hS, container);
        } else {
            SelectHexSideInternal(actor, hS, container);
        }
    }

    /// <summary>
    /// A duplicate is logged and not added, so Select is never called twice for one side.
    /// </summary>
    private void SelectHexSideInternal(string actor, HexSide hS, SelectionContainer container)
            {
        if (container.hexSides.Contains(hS))
        {
            vM.Log("HexSide already selected", Game.LOG_TYPE_ERROR);
        }
        else
        {
            container.hexSides.Add(hS);
            hS.Select(actor);
        }
    }

    private void DeselectHexSideInternal(string actor, HexSide hS, SelectionContainer container)
    {
        if (!container.hexSides.Contains(hS))
        {
            vM.Log("HexSide was not selected", Game.LOG_TYPE_ERROR);
        }
        else
        {
            hS.Deselect(actor);
            container.hexSides.Remove(hS);
        }
    }

    /// <summary>
    /// Single-select: every current vertex is dropped before the new one is added.
    /// </summary>
    private void SelectHexVertex(string actor, SelectionContainer container, HexVertex hV)
    {
        foreach (HexVertex hv in container.hexVertices.ToArray())
        {
            DeselectHexVertexInternal(actor, hv, container);
        }
        SelectHexVertexInternal(actor, hV, container);
    }

    /// <summary>
    /// Toggle without clearing other selected vertices.
    /// </summary>
    private void SelectHexVertexAdd(string actor, SelectionContainer container, HexVertex hV)
    {
        if (container.hexVertices.Contains(hV))
        {
            DeselectHexVertexInternal(actor, hV, container);
        } else {
            SelectHexVertexInternal(actor, hV, container);
        }
    }

    private void SelectHexVertexInternal(string actor, HexVertex hV, SelectionContainer container)
    {
        if (container.hexVertices.Contains(hV))
        {
            vM.Log("HexVertex already selected", Game.LOG_TYPE_ERROR);
        }
        else
        {
            container.hexVertices.Add(hV);
            hV.Select(actor);
        }
    }

    private void DeselectHexVertexInternal(string actor, HexVertex hV, SelectionContainer container)
    {
        if (!container.hexVertices.Contains(hV))
        {
            vM.Log("HexVertex was not selected", Game.LOG_TYPE_ERROR);
        }
        else
        {
            hV.Deselect(actor);
            container.hexVertices.Remove(hV);
        }
    }

    /// <summary>
    /// Has no Contains check, so it relies on the caller having cleared the side's counters first.
    /// </summary>
    private void SelectPlayerCountersNew(string actor, List<PlayerCounter> playerCountersInHex, SelectionContainer container)
    {
        foreach (PlayerCounter pc in playerCountersInHex)
        {
            SelectCounterInternal(actor, pc, container);
        }
    }

    /// <summary>
    /// Each counter is checked individually, so a hex with mixed states ends with every counter's
    /// state flipped.
    /// </summary>
    private void SelectPlayerCountersAdd(string actor, List<PlayerCounter> playerCountersInHex, SelectionContainer container)
    {
        foreach (PlayerCounter pc in playerCountersInHex)
        {
            if (container.playerCounters.Contains(pc))
            {
                DeselectCounterInternal(actor, pc, container);
            }
            else
            {
                SelectCounterInternal(actor, pc, container);
            }
        }
    }

    private void SelectCounter(string actor, PlayerCounter c, SelectionContainer container)
    {
        if (container.playerCounters.Contains(c))
        {
            DeselectCounterInternal(actor, c, container);
        } else {
            SelectCounterInternal(actor, c, container);
        }    
    }

    /// <summary>
    /// Both containers are checked, each with its own side's actor, so a counter leaving the
    /// scenario drops out of every selection, including one made by the engine actor.
    /// </summary>
    public void DeselectCounterOnRemove(PlayerCounter c)
    {
        if (attacker.playerCounters.Contains(c))
        {
            DeselectCounterInternal(ww2t.scenario.attacker, c, attacker);
        }
        if (defender.playerCounters.Contains(c))
        {
            DeselectCounterInternal(ww2t.scenario.defender, c, defender);
        }
    }

    /// <summary>
    /// Has no duplicate check; callers test playerCounters first. The counter's owner must be a key
    /// in the owner dictionaries, that is, one of Scenario.SCENARIO_SIDES. Because of the else-if,
    /// a counter goes into the unit list or the support-weapon list, never both.
    /// </summary>
    private void SelectCounterInternal(string actor, PlayerCounter c, SelectionContainer container)
    {
        container.playerCounters.Add(c);
        c.Select(actor);
        container.playerCountersByOwner[c.owner].Add(c);
        
        if (c.Is(typeof(Unit)))
        {
            Unit u = (Unit)c;
            container.unitsByOwner[u.owner].Add(u);
        }
        else if (c.Is(typeof(SupportWeapon)))
        {
            SupportWeapon svw = (SupportWeapon)c;
            container.supportWeaponsByOwner[svw.owner].Add(svw);
        }

        // Special check if both player see setup areas when the player inspects units of both sides in setup phase
        if (c.Is(typeof(Unit)) || c.Is(typeof(SupportWeapon)))
        {
            if (ww2t.ww2tmode == WW2TMode.Scenario) 
            {
                // In scenario mode, during the setup phase or for an offboard counter, the
                // counter's setup area is selected too. SelectSetupArea clears the side's other
                // areas, so only the latest counter's area stays.
                if (ww2t.scenarioPlayer.GetCurrentPhase() == vM.game.ww2t.scenarioPlayer.setupPhase || c.IsOffboard())
                {
                    if (!container.setupAreas.Contains(c.setupCondition.setupArea))
                    {
                        SelectSetupArea(actor, container, c.setupCondition.setupArea);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mirrors SelectCounterInternal. List.Remove returns false rather than throwing when the
    /// counter is absent, so the removals tolerate a missing entry.
    /// </summary>
    private void DeselectCounterInternal(string actor, PlayerCounter c, SelectionContainer container) 
    {
        container.playerCounters.Remove(c);
        c.Deselect(actor);
        
        container.playerCountersByOwner[c.owner].Remove(c);       
        
        if (c.Is(typeof(Unit)))
        {
            Unit u = (Unit)c;
            container.unitsByOwner[c.owner].Remove(u);
        }
        else if (c.Is(typeof(SupportWeapon)))
        {
            SupportWeapon svw = (SupportWeapon)c;
            container.supportWeaponsByOwner[svw.owner].Remove(svw);
        }
        // Check if there are more counters then
        // Sniper in the setupArea or deselect setupArea
        bool deselectSetupArea = true;
        // Only the remaining counters of the same owner are scanned. If another selected unit
        // shares area 3, area 3 stays; if only a Sniper remains there, area 3 is deselected.
        foreach (PlayerCounter pc in container.playerCountersByOwner[c.owner])
        {
            
            if (!pc.Is(typeof(Sniper)) && !c.Is(typeof(Sniper)))
            {
                // Two counters exist
                if (pc.setupCondition.setupAreaID == c.setupCondition.setupAreaID) 
                {
                    deselectSetupArea = false;
                    break;
                }
            }
        }
        // When c is a Sniper, the loop never clears the flag, and this check leaves its area
        // alone.
        if (deselectSetupArea && !c.Is(typeof(Sniper)))
        {
            DeselectSetupAreaInternal(actor, c.setupCondition.setupArea, container);
        }
    }

    /// <summary>
    /// Equal counts plus every selected counter found in the hex counts as identical. Two empty
    /// lists are identical, so clicking an empty hex with nothing selected only clears again.
    /// </summary>
    private bool CountersIdentical(List<PlayerCounter> selectedPlayerCounters, List<PlayerCounter> hexPlayerCounters)
    {
        bool identical = true;
        if (selectedPlayerCounters.Count == hexPlayerCounters.Count)
        {
            foreach (PlayerCounter pc in selectedPlayerCounters)
            {
                if (!hexPlayerCounters.Contains(pc))
                {
                    identical = false;
                    break;
                }
            }
        }
        else
        {
            identical = false;
        }
        return identical;
    }

    /// <summary>
    /// Returns the container's own list; changing it bypasses the Select and Deselect calls made by
    /// the helpers.
    /// </summary>
    public List<PlayerCounter> GetPlayerCounters(string actor)
    {
        if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
        {
            return attacker.playerCounters;
        }
        else
        {
            return defender.playerCounters;
        }
    }

    /// <summary>
    /// The owner must be one of the keys created in SelectionContainer's constructor.
    /// </summary>
    public List<PlayerCounter> GetPlayerCounters(string actor, string owner)
    {
        if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
        {
            return attacker.playerCountersByOwner[owner];
        }
        else
        {
            return defender.playerCountersByOwner[owner];
        }
    }

    public List<Unit> GetUnits(string actor, string owner)
    {
        if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
        {
            return attacker.unitsByOwner[owner];
        }
        else
        {
            return defender.unitsByOwner[owner];
        }
    }

    public List<SupportWeapon> GetSupportWeapons(string actor, string owner)
    {
        if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
        {
            return attacker.supportWeaponsByOwner[owner];
        }
        else
        {
            return defender.supportWeaponsByOwner[owner];
        }
    }

    public bool IsAttackerHexSelected()
    {
        if (attacker.hexes != null && attacker.hexes.Count > 0)
        {
            return true;
        }
        return false;
    }

    public bool IsDefenderHexSelected()
    {
        if (defender.hexes != null && defender.hexes.Count > 0)
        {
            return true;
        } return false;
    }

    public bool IsDefenderHexVertexSelected()
    {
        if (defender.hexVertices != null && defender.hexVertices.Count > 0)
        {
            return true;
        }
        return false;
    }

    public bool IsDefenderHexSideSelected()
    {
        if (defender.hexSides != null && defender.hexSides.Count > 0)
        {
            return true;
        }
        return false;
    }

    public bool IsPlayerCounterSelected(string actor, PlayerCounter pC)
    {
        if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
        {
            return attacker.playerCounters.Contains(pC);
        }
        else
        {
            return defender.playerCounters.Contains(pC);
        }
    }

    public List<Location> GetLocations(string actor)
    {
        if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
        {
            return attacker.locations;
        }
        else
        {
            return defender.locations;
        }
    }

    public List<Hex> GetHexes(string actor)
    {
        if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
        {
            return attacker.hexes;
        }
        else
        {
            return defender.hexes;
        }
    }

    public List<HexSide> GetHexSides(string actor)
    {
        if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
        {
            return attacker.hexSides;
        }
        else
        {
            return defender.hexSides;
        }
    }

    public List<HexVertex> GetHexVertices(string actor)
    {
        if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
        {
            return attacker.hexVertices;
        }
        else
        {
            return defender.hexVertices;
        }
    }

    public bool IsAttackerHex(Hex h)
    {
        return attacker.hexes.Contains(h);
    }

    public bool IsDefenderHex(Hex h)
    {
        return defender.hexes.Contains(h);
    }

    public bool IsAttackerHexSide(HexSide hS)
    {
        return attacker.hexSides.Contains(hS);
    }

    public bool IsDefenderHexSide(HexSide hS)
    {
        return defender.hexSides.Contains(hS);
    }

    public bool IsAttackerHexVertex(HexVertex hV)
    {
        return attacker.hexVertices.Contains(hV);
    }

    public bool IsDefenderHexVertex(HexVertex hV)
    {
        return defender.hexVertices.Contains(hV);
    }

    /// <summary>
    /// Any actor that is not engine or attacker is checked against the defender's areas.
    /// </summary>
    public bool IsSetupAreaSelected (SetupArea sA, string actor)
    {
        bool selected = false;

        if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
        {
            selected = attacker.setupAreas.Contains(sA);
        }
        else
        {
            selected = defender.setupAreas.Contains(sA); ;
        }

        return selected;
    }

    /// <summary>
    /// Returns the first selected area, or null when there is none. A non-attacker actor reads the
    /// defender's list.
    /// </summary>
    public SetupArea GetSetupArea(string actor)
    {
        SetupArea sA = null;
        if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
        {
            if (attacker.setupAreas.Count > 0)
            {
                sA = attacker.setupAreas[0];
            }
        }
        else if (defender.setupAreas.Count > 0)
        {
            sA = defender.setupAreas[0];
        }
        return sA;
    }

    // May return null
    public Hex GetHex(string actor)
    {
        if (actor == WW2T.ACTOR_ENGINE || actor == ww2t.scenario.attacker)
        {
            return GetAttackerHex();
        }
        else
        {
            return GetDefenderHex();
        }
    }

    
    // May return null
    public Location GetAttackerLocation()
    {
        Location h = null;
        if (attacker.locations != null && attacker.locations.Count > 0)
        {
            h = attacker.locations[0];
        }

        return h;
    }

    // May return null
    public Location GetDefenderLocation()
    {
        Location h = null;
        if (defender.locations != null && defender.locations.Count > 0)
        {
            h = defender.locations[0];
        }
        return h;
    }

    // May return null
    public Hex GetAttackerHex()
    {
        Hex h = null;
        if (attacker.hexes != null && attacker.hexes.Count > 0)
        {
            h = attacker.hexes[0];
        }

        return h;
    }

    // May return null
    public Hex GetDefenderHex()
    {
        Hex h = null;
        if (defender.hexes != null && defender.hexes.Count > 0)
        {
            h = defender.hexes[0];
        }
        return h;
    }

    // May return null
    public HexSide GetDefenderHexSide()
    {
        HexSide hS = null;
        if (defender.hexSides != null && defender.hexSides.Count > 0)
        {
            hS = defender.hexSides[0];
        }
        return hS;
    }

    // May return null
    public HexVertex GetDefenderHexVertex()
    {
        HexVertex hV = null;
        if (defender.hexVertices != null && defender.hexVertices.Count > 0)
        {
            hV = defender.hexVertices[0];
        }
        return hV;
    }
}
/// <summary>
/// Container to store all Hexes, Locations and PlayerCounters per Actor (Attacker, Defender)
/// </summary>
public class SelectionContainer
{
    // Will just be one hex, but list for increased flexibility
    public List<Hex> hexes;
    /// <summary>
    /// Locations, sides, vertices and setup areas are lists in the order they were selected; the
    /// getters return element 0 as the current choice.
    /// </summary>
    public List<Location> locations;
    public List<PlayerCounter> playerCounters;
    public List<HexSide> hexSides;
    public List<HexVertex> hexVertices;
    public List<SetupArea> setupAreas;
    // Identical structure as in hex PlayerCounters
    public Dictionary<string, List<PlayerCounter>> playerCountersByOwner;
    /// <summary>
    /// Subsets of playerCountersByOwner, kept in step by SelectCounterInternal and
    /// DeselectCounterInternal.
    /// </summary>
    public Dictionary<string, List<Unit>> unitsByOwner;
    public Dictionary<string, List<SupportWeapon>> supportWeaponsByOwner;

    /// <summary>
    /// An empty list is made for each scenario side, so indexing by a side's name works before
    /// anything is selected.
    /// </summary>
    public SelectionContainer()
    {
        playerCountersByOwner = new Dictionary<string, List<PlayerCounter>>();
        unitsByOwner = new Dictionary<string, List<Unit>>();
        supportWeaponsByOwner = new Dictionary<string, List<SupportWeapon>>();

        // Loop over current scenario sides
        foreach (string s in Scenario.SCENARIO_SIDES)
        {
            playerCountersByOwner.Add(s, new List<PlayerCounter>());
            unitsByOwner.Add(s, new List<Unit>());
            supportWeaponsByOwner.Add(s, new List<SupportWeapon>());
        }
        hexes = new List<Hex>();
        locations = new List<Location>();
        playerCounters = new List<PlayerCounter>();
        hexSides = new List<HexSide>();
        hexVertices = new List<HexVertex>();
        setupAreas = new List<SetupArea>();
    }

    /// <summary>
    /// Unlike the constructor's state, the owner dictionaries are left with no keys at all, not
    /// with empty lists per side.
    /// </summary>
    public void Clear()
    {
        hexes.Clear();
        locations.Clear();
        playerCounters.Clear();
        hexSides.Clear();
        hexVertices.Clear();
        setupAreas.Clear();

        playerCountersByOwner.Clear();
        unitsByOwner.Clear();
        supportWeaponsByOwner.Clear();
    }
}
