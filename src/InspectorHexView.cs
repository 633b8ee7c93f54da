/*
 * Builds and refreshes the hex inspector panel for the first hex of an Inspection. It adds one
 * clickable column per location, grouped by location type, then property rows and setup-area rows
 * for the locations the GUI actor has selected. Inspect destroys all previously created UI objects
 * and rebuilds everything; SelectLocation and DeselectLocation change one column's highlight, and
 * a select also rebuilds the property and setup-area rows. A column's index in uiLocationCols is
 * also its index in uiHighlightImages and its key in the id dictionaries, so AddLocationToUI fills
 * all four together. Clicks are forwarded to the InspectorHexInput given to SetInspectorInput.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;


public class InspectorHexView : AbstractView
{

    /// <summary>
    /// Sets the column order; a location whose type is not in this array gets no column.
    /// </summary>
    private static string[] LOCATION_ORDER = { Location.TYPE_CENTER, Location.TYPE_EXTERNAL, Location.TYPE_BASE, Location.TYPE_SEWAGE };
    /// <summary>
    /// The array index is the property ID passed to AddProperty and used in propertyValues, so the
    /// literals there must match this order (12 is the setup-area label, 13 is TEM); its 14 entries
    /// match the 14 slots of propertyValues.
    /// </summary>
    private static string[] PROPERTY_NAMES = { "Coordinate", "Stairwell up", "Stairwell down", "...", "Hex Sides\n(N,NE...cw)", "Location Type", "Location ID", "Terrain", "Level", "Height", "Terrain ID", "In Control", "Setup Area", "TEM" };

    public const string HEX_VIEW_BUTTON_SHOW_SETUP_AREA = "showSA";
    public const string HEX_VIEW_BUTTON_SELECT_SETUP_AREA = "selectSA";

    public GameObject locationPrefab;
    public GameObject propertyPrefab;
    public GameObject propertyRowPrefab;
    public GameObject buttonPrefab;
    /// <summary>
    /// Column index to location id, the inverse of locationIDToImageID.
    /// </summary>
    public Dictionary<int, int> locationColsToID;

    private InputManager inputManager;
    private InspectorHexInput inspectorInput;

    private Transform inspectorLocations;
    private Transform inspectorProperties;

    private List<Transform> uiPropertyRows;
    private List<Image> uiLocationCols;
    private List<Image> uiHighlightImages;
    /// <summary>
    /// Property IDs in the order they were first given a value, which is the order their rows are
    /// shown.
    /// </summary>
    private List<int> displayedProperties;
    private string[] propertyValues;
    private Dictionary<int, bool> locationIsSelected;
    private Dictionary<int, int> locationIDToImageID;
    private Inspection inspection;
    // Methods ------------------------------------------------

    private void Awake()
    {
        // GameObject.Find returns null for a path that does not exist, so renaming any object in
        // these scene paths makes .transform throw here.
        inspectorLocations = GameObject.Find(
            "Canvas/Layout/Center/Right/Hex Inspector/Locations Background/Scroll Rect/" +
            "Scroll Rect Content Location Inspector").transform;
        inspectorProperties = GameObject.Find(
            "Canvas/Layout/Center/Right/Hex Inspector/Properties Background/Hex Inspector Properties/" +
            "Scroll Rect Hex Inspector Properties").transform;
        displayedProperties = new List<int>();
        Setup();
    }




    /// <summary>
    /// The click listeners read this field when a click happens, not when they are created, so it
    /// must be set before the first click but may be set after Inspect.
    /// </summary>
    public void SetInspectorInput(InspectorHexInput iI)
    {
        inspectorInput = iI;
    }

    private void Setup()
    {
        locationColsToID = new Dictionary<int, int>();
        uiLocationCols = new List<Image>();
        uiHighlightImages = new List<Image>();
        locationIsSelected = new Dictionary<int, bool>();
        locationIDToImageID = new Dictionary<int, int>();
        uiPropertyRows = new List<Transform>();
    }

    /// <summary>
    /// Highlight images are children of the destroyed column objects and go with them, so their
    /// list only needs clearing.
    /// </summary>
    private void Reset()
    {
        foreach (Image im in uiLocationCols)
        {
            GameObject.Destroy(im.gameObject);
        }

        uiLocationCols.Clear();
        uiHighlightImages.Clear();
        locationIDToImageID.Clear();
        locationColsToID.Clear();
        locationIsSelected.Clear();
        ResetProperties();
    }
    private void ResetProperties()
    {
        foreach (Transform t in uiPropertyRows)
        {
            GameObject.Destroy(t.gameObject);
        }
        uiPropertyRows.Clear();
    }



    /// <summary>
    /// Reset must run first: InspectLocations uses Dictionary.Add, which throws on an id left over
    /// from the previous inspection.
    /// </summary>
    public void Inspect(Inspection inspection_)
    {
        Reset();
        inspection = inspection_;
        InspectLocations();
        InspectProperties();
        InspectSetupAreas();
    }

    /// <summary>
    /// Acts only for the GUI actor and only for a location of the first inspected hex; properties
    /// are rebuilt because they are drawn from the current selection.
    /// </summary>
    public void SelectLocation(Location l, string actor)
    {
        if (actor == vM.game.ww2t.guiActor)
        {
            if (vM.game.ww2t.inspection.hexes.Count > 0)
            {
                if (vM.game.ww2t.inspection.hexes[0].locations.Contains(l))
                {
                    locationIsSelected[l.id] = true;
                    SetLocationSelection(l);
                    ResetProperties();
                    InspectProperties();
                    InspectSetupAreas();
                }
            }
        }
    }

    /// <summary>
    /// Only the highlight changes here; the property rows are left as they are.
    /// </summary>
    public void DeselectLocation(Location l, string actor)
    {
        if (actor == vM.game.ww2t.guiActor)
        {
            if (vM.game.ww2t.inspection.hexes.Count > 0)
            {
                if (vM.game.ww2t.inspection.hexes[0].locations.Contains(l))
                {
                    locationIsSelected[l.id] = false;
                    SetLocationSelection(l);
                }
            }
        }
    }
    private void SetLocationSelection(Location l)
    {
        // Throws KeyNotFoundException unless InspectLocations created a column for this location;
        // selection shows as alpha 1 or 0, keeping the prefab's RGB.
        Image highlightImage = uiHighlightImages[locationIDToImageID[l.id]];
        Color col = highlightImage.color;
        if (locationIsSelected[l.id])
        {
            highlightImage.color = new Color(col.r, col.g, col.b, 1);
        }
        else
        {
            highlightImage.color = new Color(col.r, col.g, col.b, 0);
        }
    }

    private void SetSetupAreaSelection(SetupArea sA)
    {

    }

    private void InspectLocations()
    {
        // The outer loop runs over types, so a hex with a sewage and a center location shows the
        // center column first.
        if (inspection.hexes.Count > 0)
        {
            foreach (string type in LOCATION_ORDER)
            {
                foreach (Location l in inspection.hexes[0].locations)
                {
                    if (l.type == type)
                    {
                        AddLocationToUI(l);
                        List<Location> selectedLocations = vM.game.ww2t.selection.GetLocations(vM.game.ww2t.guiActor);
                        if (selectedLocations.Contains(l))
                        {
                            locationIsSelected[l.id] = true;
                        }
                        else
                        {
                            // Add is safe only because Reset cleared the dictionary; the selected
                            // branch uses the indexer instead.
                            locationIsSelected.Add(l.id, false);
                        }
                        SetLocationSelection(l);
                    }
                }
            }
        }
    }
    private void AddLocationToUI(Location l)
    {
        var locationPanel = GameObject.Instantiate(locationPrefab).GetComponent<Image>();
        locationPanel.transform.SetParent(inspectorLocations, false);
        uiLocationCols.Add(locationPanel);
        var locationImage = locationPanel.transform.FindChild("Masked Panel/Terrain").GetComponent<Image>();
        var hightlightImage = locationPanel.transform.FindChild("Highlight").GetComponent<Image>();
        uiHighlightImages.Add(hightlightImage);
        locationImage.sprite = vM.spriteManager.GetTerrainSprite(l.terrain);

        // The math fits the sprite into a square UI rect. Example: bounds width 2 and
        // orthographicSize 5 give size 10; with terrain.scale 1, scale = 10/1/70 ≈ 0.143 and
        // localScale ≈ 7. The pivot works out to -bounds.min divided by bounds width, so
        // bounds.min (-1,-1) with width 2 gives pivot (0.5, 0.5).
        Vector3 offset = locationImage.sprite.bounds.min;
        float size = (locationImage.sprite.bounds.size.x * vM.uiCamera.orthographicSize);
        float scale = size / l.terrain.scale / 70;
        locationImage.rectTransform.sizeDelta = new Vector2(size, size);
        locationImage.transform.localScale = new Vector3(1 / scale, 1 / scale, 1);
        locationImage.rectTransform.pivot = new Vector2(-offset.x * vM.uiCamera.orthographicSize / size, -offset.y * vM.uiCamera.orthographicSize / size);
        // Enlarges the highlight by 10% so it frames the panel.
        hightlightImage.transform.localScale *= 1.1f;

        Button locationButton = locationPanel.GetComponent<Button>();
        // A local copy is captured so each listener keeps its own index rather than reading a
        // shared variable.
        int locationIndex = uiLocationCols.Count - 1;
        locationButton.onClick.AddListener(() => inspectorInput.Clicked(locationIndex));
        locationColsToID.Add(locationIndex, l.id);
        locationIDToImageID.Add(l.id, locationIndex);
    }
    
    private void InspectProperties()
    {
        if (inspection.hexes.Count > 0)
        {
            displayedProperties.Clear();
            // One empty slot per PROPERTY_NAMES entry; AddProperty treats empty as unset.
            propertyValues = new string[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                                            string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
            Hex hex = inspection.hexes[0];
            AddProperty(0, hex.x.ToString() + "," + hex.y.ToString());
            List<Location> selectedLocations = vM.game.ww2t.selection.GetLocations(vM.game.ww2t.guiActor);
            // Values from several selected locations are joined in one row, e.g. levels 0 and 1
            // give "0, 1"; with no selection only the coordinate and hex sides are shown.
            foreach (Location l in selectedLocations)
            {
                AddProperty(5, l.type);
                AddProperty(6, l.id.ToString());
                AddProperty(13, vM.game.ww2t.terrainChart.GetTEM(l).ToString());
                AddProperty(11, l.GetControl());
                AddProperty(7, l.terrain.GetType().ToString());
                AddProperty(10, l.terrain.terrainID.ToString());
                AddProperty(8, l.level.ToString());
                AddProperty(9, l.height.ToString());
                if(l.HasStairwellUp())
                {
                    AddProperty(1, "Yes");
                }
                if(l.HasStairwellDown())
                {
                    AddProperty(2, "Yes");
                }
            }
            // One hex-side terrain type name per line; Trim drops the trailing newline.
            string hexSidesTerrainString = string.Empty;
            foreach (HexSide hs in hex.hexSides)
            {
                hexSidesTerrainString += hs.terrain.GetType().ToString() + "\n";
            }
            AddProperty(4, hexSidesTerrainString.Trim());
            for (int i = 0; i < displayedProperties.Count; i++)
            {
                AddUIProperty(PROPERTY_NAMES[displayedProperties[i]], propertyValues[displayedProperties[i]]);
            }
        }
    }
    /// <summary>
    /// An addition equal to the whole current value is skipped, so "0" then "0" stays "0", but "0",
    /// "1", "0" gives "0, 1, 0".
    /// </summary>
    private void AddProperty(int propertyID, string addition)
    {
        if (propertyValues[propertyID] != addition)
        {
            if (propertyValues[propertyID] != string.Empty)
            {
                propertyValues[propertyID] += ", ";
            }
            propertyValues[propertyID] += addition;
            if (!displayedProperties.Contains(propertyID))
            {
                displayedProperties.Add(propertyID);
            }
        }
    }
    private void AddUIProperty(string name, string value)
    {
        // The name Text goes in before the value Text, so the row reads name then value;
        // destroying the row in ResetProperties removes both.
        var propertyRow = GameObject.Instantiate(propertyRowPrefab).transform;
        propertyRow.SetParent(inspectorProperties, false);
        uiPropertyRows.Add(propertyRow);
        var property = GameObject.Instantiate(propertyPrefab).GetComponent<Text>();
        property.text = name;
        property.transform.SetParent(propertyRow, false);
        property = GameObject.Instantiate(propertyPrefab).GetComponent<Text>();
        property.text = value;
        property.transform.SetParent(propertyRow, false);
    }

    /// <summary>
    /// Runs after InspectProperties so these rows come below the properties; they share
    /// uiPropertyRows so ResetProperties removes them too.
    /// </summary>
    private void InspectSetupAreas()
    {
        if (inspection.hexes.Count > 0)
        {
            List<Location> selectedLocations = vM.game.ww2t.selection.GetLocations(vM.game.ww2t.guiActor);
            foreach (Location l in selectedLocations)
            {
                foreach(SetupArea sA in l.GetSetupAreas())
                {
                    // A location in several setup areas gets one row per area, labelled with that
                    // area's id.
                    AddSetupAreaUIProperty(PROPERTY_NAMES[12] + " #" + sA.id, sA);
                }
            }
        }
    }
    private void AddSetupAreaUIProperty(string name, SetupArea sA)
    {
        // Each row holds the label and a nested row with a show button and a select button, both
        // bound to this setup area's id.
        var propertyRow = GameObject.Instantiate(propertyRowPrefab).transform;
        propertyRow.SetParent(inspectorProperties, false);
        uiPropertyRows.Add(propertyRow);
        var property = GameObject.Instantiate(propertyPrefab).GetComponent<Text>();
        property.text = name;
        property.transform.SetParent(propertyRow, false);
        var buttonRow = GameObject.Instantiate(propertyRowPrefab).transform;
        buttonRow.SetParent(propertyRow, false);
        Button bS = GameObject.Instantiate(buttonPrefab).GetComponent<Button>();
        bS.GetComponent<Image>().sprite = vM.spriteManager.GetUISprite(SpriteManager.UI_SHOW);
        bS.onClick.AddListener(() => inspectorInput.ClickedSetupAreaShow(sA.id));
        // The handler is given the id as a string, while the onClick listener above passes the
        // numeric id.
        bS.GetComponent<ButtonEventHandler>().Initialize(inspectorInput, sA.id.ToString());
        bS.transform.SetParent(buttonRow, false);
        bS = GameObject.Instantiate(buttonPrefab).GetComponent<Button>();
        bS.GetComponent<Image>().sprite = vM.spriteManager.GetUISprite(SpriteManager.UI_SELECT);
        bS.onClick.AddListener(() => inspectorInput.ClickedSetupAreaSelect(sA.id));
        bS.GetComponent<ButtonEventHandler>().Initialize(inspectorInput, sA.id.ToString());
        bS.transform.SetParent(buttonRow, false);
    }
    /// <summary>
    /// Both Log overrides discard their output.
    /// </summary>
    public override void Log(string output)
    {

    }

    public override void Log(string output, int logType)
    {

    }

}
