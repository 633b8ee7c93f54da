/*
 * Builds and refreshes a counter inspector panel: a scrollable grid of counter sprites for one
 * owner taken from an Inspection, plus a property list that summarizes whichever of those counters
 * the GUI actor has selected. Each rebuild starts with Reset, which destroys the sprites, rows,
 * dividers and property rows made before. InspectCounters then stores the inspection and queues
 * the chosen owner's counters with their sprites. It lays them out row by row before
 * InspectProperties fills the property list. The counterIDToRowsCols and counterRowsColsToID maps
 * tie grid cells to counter ids, and cell clicks and attacker/defender button clicks go to the
 * InspectorCountersInput given through SetInspectorInput. The first Reset also measures the
 * template counter cell and destroys it, so it must run before any counter is laid out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InspectorCountersView : AbstractView {
    /// <summary>
    /// Prefabs instantiated at run time: rows hold one Image cell per counter, dividers carry a hex
    /// label, property rows hold a name and a value text, and the mask prefab is stretched over the
    /// counter scroll area.
    /// </summary>
    public GameObject counterRowPrefab;
    public GameObject counterColPrefab;
    public GameObject counterColFlagPrefab;
    public GameObject counterHexDivider;
    public GameObject propertyPrefab;
    public GameObject propertyRowPrefab;
    public GameObject uiSpriteMaskPrefab;

    private InputManager inputManager;
    private InspectorCountersInput inspectorInput;
    private Transform inspectorCounters;
    private Transform inspectorProperties;

    /// <summary>
    /// uiCounterCols[row][col] is the highlight Image of each grid cell; uiCounterRows and
    /// uiCounterCols grow together, one list of cells per row.
    /// </summary>
    private List<Transform> uiCounterRows;
    private List<Transform> hexDividers;
    private List<List<Image>> uiCounterCols;
    private List<Transform> uiPropertyRows;

    /// <summary>
    /// Keyed by counter id: the sprite created for each queued counter, and the flag count
    /// CreateCounterSprite returned for it, which later sets the row height.
    /// </summary>
    private Dictionary<int, GameObject> counterSprites;
    private Dictionary<int, int> counterSpriteFlags;

    /// <summary>
    /// Counters of the viewed owner, ordered by the composite key built in AddCounter under the
    /// supplied comparer; both layout passes and InspectProperties iterate it.
    /// </summary>
    private SortedList<int, PlayerCounter> countersSorted;
    /// <summary>
    /// Two-way map between a counter id and its grid cell; the id side stores a two-element list of
    /// row then column.
    /// </summary>
    private Dictionary<int, List<int>> counterIDToRowsCols;
    /// <summary>
    /// Highlight state per displayed counter id; it drives only the cell alpha, while
    /// InspectProperties asks the game selection directly.
    /// </summary>
    private Dictionary<int, bool> counterIsSelected;
    public Dictionary<KeyPair, int> counterRowsColsToID;
    /// <summary>
    /// Property indices in the order they first received a value, which is the order their rows are
    /// shown.
    /// </summary>
    private List<int> displayedProperties;

    private Inspection lastInspection;
    /// <summary>
    /// Display names indexed by the Properties enum values; propertyValues must have the same
    /// length (34) and the enum order must match this list.
    /// </summary>
    private static string[] PROPERTY_NAMES = {"ID", "Type", "Coordinate", "Location", "Nationality",
    "MF (Lead/Road)", "MF spent", "IPC/PP/Lead=-MF", "Possessed by", "Is Broken", "Move Ended",
    "Lost inherent FP", "Is DM", "Must Rout", "Can Rout", "Must CC", "Is Pinned", "PP", "Morale",
    "Is Wounded", "Leadership DRM", "Setup Turn/Area", "Exhausted (CX)", "Repair #", "Level",
    "DC Op. Placed", "In Melee", "Withdr Melee L#", "SW Usage #", "Breakdown #", "LOS to Unit#",
    "Spraying Fire", "Assault Fire", "Rate of Fire"};

    private Button inspectAttackerButton;
    private Button inspectDefenderButton;

    private Scrollbar scrollbarCountersVertical;

    /// <summary>
    /// World size of the template counter cell, measured once in SetupSpriteMask and used to scale
    /// every sprite.
    /// </summary>
    private Vector2 uiCounterImageWorldSize;
    private Transform uiSpriteMask;
    /// <summary>
    /// Owner whose counters are shown; empty until a nationality is chosen, so a plain Inspect
    /// before then adds no counter unless a counter has an empty owner.
    /// </summary>
    private string viewNationality = string.Empty;

    /// <summary>
    /// Last row and column assigned by the layout passes; InspectCounters resets them to -1 so that
    /// the first row becomes 0.
    /// </summary>
    private int unitCol = 0;
    private int unitRow = 0;
    private string[] propertyValues;

    /// <summary>
    /// Looks up the panel objects by full hierarchy path, so renaming or moving any of them breaks
    /// these lookups. Both toggle buttons start disabled until InspectCounters finds counters of
    /// the other side.
    /// </summary>
    private void Awake() {
        scrollbarCountersVertical = GameObject.Find("Canvas/Layout/Center/Left/Counter Inspector/Counter Background/Counter Divider/Scrollbar Counter Inspector Vertical").GetComponent<Scrollbar>();
        inspectorCounters = GameObject.Find("Canvas/Layout/Center/Left/Counter Inspector/Counter Background/Counter Divider/Scroll Rect Counter Inspector/Scroll Rect Content Counter Inspector").transform;
        inspectorProperties = GameObject.Find("Canvas/Layout/Center/Left/Counter Inspector/Properties Background/Properties Divider/Scroll Rect Counter Properties Inspector/Scroll Rect Content Counter Properties Inspector").transform;
        displayedProperties = new List<int>();

        var inspectAttackerButtonT = GameObject.Find("Canvas/Layout/Center/Left/Counter Inspector/Toggle Buttons/Button Attacker").transform;
        inspectAttackerButton = inspectAttackerButtonT.GetComponent<Button>();
        // The listener reads inspectorInput at click time, so SetInspectorInput has to run before
        // the first click.
        inspectAttackerButton.onClick.AddListener(() => {
            inspectorInput.InspectAttacker();
        });

        var inspectDefenderButtonT = GameObject.Find("Canvas/Layout/Center/Left/Counter Inspector/Toggle Buttons/Button Defender").transform;
        inspectDefenderButton = inspectDefenderButtonT.GetComponent<Button>();
        inspectDefenderButton.onClick.AddListener(() => {
            inspectorInput.InspectDefender();
        });

        inspectAttackerButton.interactable = false;
        inspectDefenderButton.interactable = false;

        Setup();
    }

    public void SetInspectorInput(InspectorCountersInput iI) {
        inspectorInput = iI;
    }

    /// <summary>
    /// Creates every collection the rebuild methods use; Awake calls it once, and Reset clears
    /// these collections rather than recreating them.
    /// </summary>
    private void Setup() {
        uiCounterRows = new List<Transform>();
        hexDividers = new List<Transform>();
        uiCounterCols = new List<List<Image>>();
        counterIDToRowsCols = new Dictionary<int, List<int>>();
        counterIsSelected = new Dictionary<int, bool>();
        counterSprites = new Dictionary<int, GameObject>();
        counterSpriteFlags = new Dictionary<int, int>();
        countersSorted = new SortedList<int, PlayerCounter>(new DuplicateKeyComparerHighToLow<int>());
        counterRowsColsToID = new Dictionary<KeyPair, int>();
        uiPropertyRows = new List<Transform>();
        viewNationality = string.Empty;
    }

    /// <summary>
    /// Tears down the previous rebuild: destroys sprites, rows and dividers, clears all maps,
    /// empties the property panel and disables both toggle buttons. On the first call it also
    /// builds the sprite mask, which removes the template row before any new rows are added.
    /// </summary>
    private void Reset() {
        counterIDToRowsCols.Clear();
        counterIsSelected.Clear();
        counterRowsColsToID.Clear();

        foreach (var s in counterSprites) {
            Destroy(s.Value);
        }
        foreach (var r in uiCounterRows) {
            Destroy(r.gameObject);
        }
        foreach (var d in hexDividers) {
            Destroy(d.gameObject);
        }
        hexDividers.Clear();
        uiCounterRows.Clear();
        uiCounterCols.Clear();
        ResetProperties();

        counterSprites.Clear();
        counterSpriteFlags.Clear();
        countersSorted.Clear();

        inspectAttackerButton.interactable = false;
        inspectDefenderButton.interactable = false;

        if (uiSpriteMask == null) {
            SetupSpriteMask();
        }
    }

    /// <summary>
    /// Scales the mask so that its renderer bounds match the scroll rect's world-space size;
    /// corners[0] is bottom-left and corners[2] top-right, so a 4 by 3 area with a 1 by 1 mask
    /// gives scale (4, 3, 1). The mask is then centred inside the scroll rect.
    /// </summary>
    private void SetupSpriteMask() {
        var rt = GameObject.Find("Canvas/Layout/Center/Left/Counter Inspector/Counter Background/Counter Divider/Scroll Rect Counter Inspector");
        var rtTrans = rt.transform;
        var rect = rtTrans.GetComponent<RectTransform>();

        var corners = new Vector3[4];
        rect.GetWorldCorners(corners);
        float width = corners[2].x - corners[0].x;
        float height = corners[2].y - corners[0].y;

        uiSpriteMask = Instantiate(uiSpriteMaskPrefab).transform;
        uiSpriteMask.localScale = new Vector3(width / uiSpriteMask.GetComponent<Renderer>().bounds.size.x,
            height / uiSpriteMask.GetComponent<Renderer>().bounds.size.y, 1);
        uiSpriteMask.parent = rtTrans;
        uiSpriteMask.localPosition = Vector3.zero;

        // The template row is measured for uiCounterImageWorldSize and then destroyed, so these
        // paths resolve only on the first call, which the uiSpriteMask null check in Reset guards.
        var rtCounterInspectorRowT = GameObject.Find("Canvas/Layout/Center/Left/Counter Inspector/Counter Background/Counter Divider/Scroll Rect Counter Inspector/Scroll Rect Content Counter Inspector/InspectorViewCounterRow").transform;
        var rtCounterInspectorT = GameObject.Find("Canvas/Layout/Center/Left/Counter Inspector/Counter Background/Counter Divider/Scroll Rect Counter Inspector/Scroll Rect Content Counter Inspector/InspectorViewCounterRow/InspectorViewCounter").transform;
        var uiCounterRect = rtCounterInspectorT.GetComponent<RectTransform>();
        uiCounterImageWorldSize = Game.GetRTWorldSize(uiCounterRect);

        Destroy(rtCounterInspectorRowT.gameObject);
    }

    private void ResetProperties() {
        foreach (var r in uiPropertyRows) {
            Destroy(r.gameObject);
        }
        uiPropertyRows.Clear();
    }

    /// <summary>
    /// Rebuilds for the current viewNationality; with no counters the panel stays empty after
    /// Reset, both buttons stay disabled and lastInspection is left unchanged.
    /// </summary>
    public void Inspect(Inspection inspection) {
        Reset();
        if (inspection.playerCounters.Count > 0) {
            InspectCounters(inspection, viewNationality);
        }
    }

    /// <summary>
    /// Switches the viewed owner, rebuilds the panel and sets the vertical scrollbar to value 1.
    /// </summary>
    public void InspectNewNationality(Inspection inspection, string viewNationality_) {
        viewNationality = viewNationality_;

        Inspect(inspection);
        scrollbarCountersVertical.value = 1;
    }

    /// <summary>
    /// Acts only for the GUI actor and only when the counter is currently queued; the counter also
    /// needs a grid cell, since SetHighlightImage looks up its row and column. The whole property
    /// panel is rebuilt because its values merge all selected counters.
    /// </summary>
    public void SelectCounter(PlayerCounter c, string actor) {
        if (actor == vM.game.ww2t.guiActor && countersSorted.ContainsValue(c)) {
            counterIsSelected[c.id] = true;
            SetHighlightImage(c);

            ResetProperties();
            InspectProperties();
        }
    }

    /// <summary>
    /// Mirror of SelectCounter that drops the highlight and rebuilds the property panel.
    /// </summary>
    public void DeselectCounter(PlayerCounter c, string actor) {
        if (actor == vM.game.ww2t.guiActor && countersSorted.ContainsValue(c)) {
            counterIsSelected[c.id] = false;
            SetHighlightImage(c);

            ResetProperties();
            InspectProperties();
        }
    }

    /// <summary>
    /// Rebuilds from lastInspection, so an earlier inspection with at least one counter must
    /// already have stored it.
    /// </summary>
    public void InspectCountersAttacker(Inspection inspection) {
        Reset();
        viewNationality = vM.game.ww2t.scenario.attacker;

        InspectCounters(lastInspection, vM.game.ww2t.scenario.attacker);
        scrollbarCountersVertical.value = 1;
    }

    /// <summary>
    /// Same as the attacker variant, with the defender as the viewed owner.
    /// </summary>
    public void InspectCountersDefender(Inspection inspection) {
        Reset();
        viewNationality = vM.game.ww2t.scenario.defender;

        InspectCounters(lastInspection, vM.game.ww2t.scenario.defender);
        scrollbarCountersVertical.value = 1;
    }

    /// <summary>
    /// Adds only counters whose owner equals ownerOfLastCounter but gathers every owner present, so
    /// the toggle buttons offer the other side only when it has counters in the inspection.
    /// </summary>
    private void InspectCounters(Inspection inspection, string ownerOfLastCounter) {
        lastInspection = inspection;

        var nationalites = new List<string>();
        foreach (var c in inspection.playerCounters) {
            if (!nationalites.Contains(c.owner)) {
                nationalites.Add(c.owner);
            }

            if (c.owner == ownerOfLastCounter) {
                AddCounter(c);
                // A counter starts highlighted when the attacker has it selected and the GUI actor
                // is the engine or the attacker, or when the defender has it selected and the GUI
                // actor is the defender; a defender-selected counter seen by the engine actor
                // stays unhighlighted.
                if (((vM.game.ww2t.selection.IsPlayerCounterSelected(vM.game.ww2t.scenario.attacker, c)) &&
                    ((vM.game.ww2t.guiActor == WW2T.ACTOR_ENGINE) || (vM.game.ww2t.guiActor == vM.game.ww2t.scenario.attacker))) ||
                    ((vM.game.ww2t.selection.IsPlayerCounterSelected(vM.game.ww2t.scenario.defender, c)) &&
                    (vM.game.ww2t.guiActor == vM.game.ww2t.scenario.defender))) {
 
                    counterIsSelected[c.id] = true;
                } else {
                    counterIsSelected[c.id] = false;
                }
            }
        }
        

        // Any owner other than the attacker, including an empty viewNationality, takes the else
        // branch and is handled like the defender.
        if (ownerOfLastCounter == vM.game.ww2t.scenario.attacker) {
            inspectAttackerButton.interactable = false;

            if (nationalites.Contains(vM.game.ww2t.scenario.defender)) {
                inspectDefenderButton.interactable = true;
            }
        } else {
            inspectDefenderButton.interactable = false;

            if (nationalites.Contains(vM.game.ww2t.scenario.attacker)) {
                inspectAttackerButton.interactable = true;
            }
        }

        
        // The layout needs every sprite queued first, and the properties read countersSorted, so
        // both run after the loop.
        InspectCounters();
        InspectProperties();
    }

    private void AddCounter(PlayerCounter c) {

        // Composite sort key: y weighs 100000000, x weighs 1000000, level weighs 100000, and
        // GetSorting is added last. Sorting 5 at level 1 in hex (3,2) gives 5 + 100000 + 3000000 +
        // 200000000 = 203100005. Hex and level blocks stay apart only while GetSorting is 0 to
        // 99999, level 0 to 9 and x 0 to 99, which keeps each hex's counters adjacent for the
        // divider logic.
        int adjustedLevel = c.location.level * 100000 + c.hex.x * 1000000 + c.hex.y * 100000000;

        countersSorted.Add(c.GetSorting() + adjustedLevel, c);

        int flag = 0;
        var counterSprite = vM.spriteManager.CreateCounterSprite(Game.LAYER_MASK_UI,
                Game.SORTING_LAYER_DEFAULT, 
            c, Vector3.zero, vM.game.spriteMaterials[1], vM.game.spriteMaterials[4], true, ref flag);

        // Dictionary.Add throws ArgumentException if the inspection holds the same counter id
        // twice.
        counterSprites.Add(c.id, counterSprite);
        counterSpriteFlags.Add(c.id, flag);
    }

    /// <summary>
    /// Removes only the queue entry and the sprite; grid cells, both position maps and
    /// counterIsSelected keep their entries until the next Reset.
    /// </summary>
    private void RemoveCounter(PlayerCounter c) {
        if (countersSorted.ContainsValue(c)) {
            Destroy(counterSprites[c.id]);
            counterSprites.Remove(c.id);
            counterSpriteFlags.Remove(c.id);
            countersSorted.RemoveAt(countersSorted.IndexOfValue(c));
        }
    }

    /// <summary>
    /// Keeps the cell colour and only switches alpha between 1 and 0; a counter with no grid cell
    /// makes the dictionary lookup throw KeyNotFoundException.
    /// </summary>
    private void SetHighlightImage(Counter c) {
        var highlightImage = uiCounterCols[counterIDToRowsCols[c.id][0]][counterIDToRowsCols[c.id][1]];
        var curColor = highlightImage.color;
        if (counterIsSelected[c.id]) {

            highlightImage.color = new Color(curColor.r, curColor.g, curColor.b, 1);
        } else {
            highlightImage.color = new Color(curColor.r, curColor.g, curColor.b, 0);
        }
    }

    /// <summary>
    /// Rows must arrive in order: a new row is appended only when row equals the current count. col
    /// must equal the index of the cell AddUICounterCol appends, which holds when column 0 is the
    /// row's first counter and each extra column follows in turn.
    /// </summary>
    private void AddCounterToUI(PlayerCounter c, int row, int col) {
        if (uiCounterRows.Count == row) {
            AddUICounterRow();
        }

        AddUICounterCol(row);

        // The sprite is scaled to 85 percent of the measured cell size before being parented and
        // centred on the cell image.
        Game.ScaleTransformToWorldSize(counterSprites[c.id].transform, uiCounterImageWorldSize, 0.85f);

        counterSprites[c.id].transform.parent = uiCounterCols[row][col].transform;
        counterSprites[c.id].transform.localPosition = Vector3.zero;

        counterRowsColsToID.Add(new KeyPair(row, col), c.id);

        var pos = new List<int>();
        pos.Add(row);
        pos.Add(col);
        counterIDToRowsCols[c.id] = pos;

        SetHighlightImage(c);

        // Row height is 70 plus 18 per flag and only grows, so the tallest column decides it; a
        // sprite with flag 2 asks for 106.
        float rdHeight = 70f + counterSpriteFlags[c.id] * 18f;
        var l = uiCounterRows[row].GetComponent<LayoutElement>();
        if (l.preferredHeight < rdHeight) {
            l.preferredHeight = rdHeight;
        }
    }

    /// <summary>
    /// Adds a flag prefab under parent and keeps its local layout values, because
    /// worldPositionStays is false.
    /// </summary>
    private void AddFlag(Transform parent) {
        var flagT = Instantiate(counterColFlagPrefab);
        var flagRect = flagT.GetComponent<RectTransform>();
        flagRect.SetParent(parent, false);
    }

    /// <summary>
    /// Appends a row under the scroll content together with its empty cell list, keeping
    /// uiCounterRows and uiCounterCols the same length.
    /// </summary>
    private void AddUICounterRow() {
        uiCounterRows.Add(Instantiate(counterRowPrefab).transform);
        uiCounterRows[uiCounterRows.Count - 1].SetParent(inspectorCounters, false);

        uiCounterCols.Add(new List<Image>());
    }

    /// <summary>
    /// New cells start fully transparent, so nothing is highlighted until SetHighlightImage raises
    /// the alpha.
    /// </summary>
    private void AddUICounterCol(int row) {
        var imT = Instantiate(counterColPrefab);
        var imRect = imT.GetComponent<RectTransform>();
        imRect.SetParent(uiCounterRows[row], false);

        var im = imT.GetComponent<Image>();
        var imColor = im.color;
        im.color = new Color(imColor.r, imColor.g, imColor.b, 0);

        var b = imT.GetComponent<Button>();
        int myRow = row;
        // The column index is the cell count before this Add, captured in locals so each button
        // reports its own fixed row and column to inspectorInput.Clicked.
        int myCol = uiCounterCols[row].Count;
        b.onClick.AddListener(() => {
            inspectorInput.Clicked(myRow, myCol);
        });

        uiCounterCols[row].Add(im);
    }

    /// <summary>
    /// SetParent appends the divider as the last child of the scroll content, so it sits between
    /// the rows added before and after it.
    /// </summary>
    private void AddHexDivider(Hex h) {
        var divT = Instantiate(counterHexDivider).transform;
        divT.GetComponentInChildren<Text>().text = "Hex " + h.x + "," + h.y;

        hexDividers.Add(divT);

        divT.SetParent(inspectorCounters, false);
    }

    /// <summary>
    /// Merges the values of every displayed counter the GUI actor has selected, then adds one row
    /// per property that got a value.
    /// </summary>
    private void InspectProperties() {
        displayedProperties.Clear();
        // One empty slot per PROPERTY_NAMES entry, 34 in all.
        propertyValues = new string[]{string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                                                     string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                                                     string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                                                     string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                                                     string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                                                     string.Empty, string.Empty, string.Empty, string.Empty};

        foreach (var countersSortedKvp in countersSorted) {
            var c = countersSortedKvp.Value;
            if (vM.game.ww2t.selection.IsPlayerCounterSelected(
                vM.game.ww2t.guiActor,
                c)) {

                bool isConcealed = false;

                AddProperty((int)Properties.ID, c.id.ToString());
                AddProperty((int)Properties.hex, c.hex.x.ToString() + "," + c.hex.y.ToString());
                var locType = c.location.type;
                // Capitalises the first letter of the location type; an empty type string throws
                // on locType[0].
                AddProperty((int)Properties.location, char.ToUpper(locType[0]) + locType.Substring(1));
                AddProperty((int)Properties.level, c.location.level.ToString());
                AddProperty((int)Properties.nationality, c.nationality.ToString());

                if (c.Is(typeof(Unit))) {
                    var u = (Unit)c;

                    // Concealment hides details only from a GUI actor that does not own the unit;
                    // a concealed or dummy unit then shows just the base five properties and a
                    // generic type.
                    if (vM.game.ww2t.guiActor != u.owner) {
                        isConcealed = u.IsConcealed() || u.Is(typeof(Dummy));
                    }

                    AddProperty((int)Properties.type, isConcealed ? "Concealed Unit/SW" : c.GetType().ToString());


                    if (!isConcealed) {
                        AddProperty((int)Properties.isExhausted, u.isExhausted.ToString());
                        AddProperty((int)Properties.isPinned, u.isPinned.ToString());
                        AddProperty((int)Properties.hasMoveEnded, u.hasMoveEnded.ToString());
                        AddProperty((int)Properties.mfSpent, u.mfSpent.ToString());
                        AddProperty((int)Properties.mustRout, u.mustRout.ToString());
                        AddProperty((int)Properties.canRout, u.canRout.ToString());
                        AddProperty((int)Properties.mustCC, u.mustCC.ToString());
                        AddProperty((int)Properties.isInMelee, u.isInMelee.ToString());
                        AddProperty((int)Properties.withdrawingFromMelee, u.isWithdrawingFromMelee.ToString() + " (" + u.withdrawToLocation.ToString() + ")");

                        if (c.Is(typeof(Infantry))) {
                            var inf = (Infantry)c;

                            AddProperty((int)Properties.isDM, inf.isDesperationMorale + string.Empty);
                            AddProperty((int)Properties.hasLostInherentFP, inf.hasLostInherentFirepower + string.Empty);

                            AddProperty((int)Properties.isBroken, inf.isBroken.ToString());

                            float ppLeaderBonusWouldBe = 0;
                            if (c.Is(typeof(MMC))) {
                                var mmc = (MMC)c;
                                ppLeaderBonusWouldBe = mmc.ppLeaderBonusWouldBe;
                                AddProperty((int)Properties.MF, mmc.GetMFWithWouldBeBonuses().ToString());

                                AddProperty((int)Properties.sprayingFire, mmc.sprayingFire + string.Empty);
                                AddProperty((int)Properties.assaultFire, mmc.assaultFire + string.Empty);
                            } else {
                                AddProperty((int)Properties.MF, inf.GetMFWithWouldBeBonuses().ToString());
                            }

                            // Shown as IPC/PP/leader bonus = malus minus bonus; IPC 3, PP 2, bonus
                            // 1 and malus 4 give "3/2/1 = 3". The bonus stays 0 for infantry that
                            // is not MMC.
                            AddProperty((int)Properties.ipp, inf.GetIPC() + "/" + inf.pp + "/" + ppLeaderBonusWouldBe + " = " + (inf.ppMalusWouldBe - ppLeaderBonusWouldBe));

                            string moraleAdd = string.Empty;

                            if (inf.Is(typeof(SMC))) {
                                var s = (SMC)inf;

                                AddProperty((int)Properties.isWounded, s.isWounded.ToString());

                                // A wounded single-man counter also shows its stored morale in
                                // brackets after the GetMorale value.
                                if (s.isWounded) {
                                    moraleAdd = " (" + s.morale + ")";
                                }

                                if (s.Is(typeof(Leader))) {
                                    var ld = (Leader)s;
                                    AddProperty((int)Properties.leadershipDRM, ld.GetLeadershipDRM().ToString());
                                }
                            }

                            AddProperty((int)Properties.morale, inf.GetMorale().ToString() + moraleAdd);
                            AddProperty((int)Properties.supportWeaponUsages, inf.supportWeaponsUsed.Count.ToString());
                        }

                        // The setup turn is shown one-based, so turn 0 with area 2 reads "1/2".
                        AddProperty((int)Properties.setup, (c.setupCondition.turn + 1) + "/" + c.setupCondition.setupAreaID);

                    }
                } else if (c.Is(typeof(SupportWeapon))) {
                    var sw = (SupportWeapon)c;

                    // A weapon counts as concealed to a non-owner only when its possessor is
                    // concealed; an unpossessed weapon is never treated as concealed here.
                    if (vM.game.ww2t.guiActor != sw.owner) {
                        isConcealed = sw.isPossessed ? sw.isPossessedByInfantry.IsConcealed() : false;
                    }

                    AddProperty((int)Properties.type, isConcealed ? "Concealed Unit/SW" : c.GetType().ToString());

                    if (isConcealed) {
                        // Skips all remaining weapon fields, the setup field included, so a
                        // concealed weapon shows only the base properties and its type.
                        continue;
                    }

                    if (sw.isPossessed) {
                        AddProperty((int)Properties.possessedBy, sw.isPossessedBy.ToString());
                    } else {
                        AddProperty((int)Properties.possessedBy, "-");
                    }

                    AddProperty((int)Properties.swPP, sw.GetPP().ToString());

                    AddProperty((int)Properties.breakdownNumber, sw.breakdownNumber.ToString());
                    AddProperty((int)Properties.repairNumber, sw.repairNumber.ToString());
                    AddProperty((int)Properties.sprayingFire, sw.sprayingFire.ToString());
                    AddProperty((int)Properties.rateOfFire, sw.rateOfFire.ToString());


                    if (sw.Is(typeof(DemolitionCharge))) {
                        var dc = (DemolitionCharge)sw;

                        // Placed outranks intended: Yes when operably placed, otherwise In process
                        // when placement is intended, else No.
                        string operable = "No";

                        if (dc.isOperablyPlaced) {
                            operable = "Yes";
                        } else if (dc.isIntendedToPlace) {
                            operable = "In process";
                        }

                        AddProperty((int)Properties.dcop, operable);
                    }

                    AddProperty((int)Properties.setup, (c.setupCondition.turn + 1) + "/" + c.setupCondition.setupAreaID);
                }
            }
        }

        // Rows follow displayedProperties, the order in which properties first received a value,
        // not the enum order.
        for (int i = 0; i < displayedProperties.Count; i++) {
            AddUIProperty(PROPERTY_NAMES[displayedProperties[i]], propertyValues[displayedProperties[i]]);
        }
    }

    /// <summary>
    /// Compares the addition with the whole accumulated string, not with each part. False then
    /// False stays "False", and False then True gives "False, True". A later False is then appended
    /// again, giving "False, True, False".
    /// </summary>
    private void AddProperty(int propertyID, string addition) {
        if (propertyValues[propertyID] != addition) {
            if (propertyValues[propertyID] != string.Empty) {
                propertyValues[propertyID] += ", ";
            }

            propertyValues[propertyID] += addition;

            if (!displayedProperties.Contains(propertyID)) {
                displayedProperties.Add(propertyID);
            }
        }
    }

    /// <summary>
    /// Each row holds a name text and a value text made from the same prefab; a negative
    /// preferredWidth tells the layout to ignore that setting for the value text.
    /// </summary>
    private void AddUIProperty(string name, string value) {
        
        var propertyRowT = Instantiate(propertyRowPrefab).transform;
        propertyRowT.SetParent(inspectorProperties, false);

        uiPropertyRows.Add(propertyRowT);

        var propertyLeftText = Instantiate(propertyPrefab).GetComponent<Text>();
        propertyLeftText.text = name;
        propertyLeftText.transform.SetParent(propertyRowT, false);

        var propertyRightText = Instantiate(propertyPrefab).GetComponent<Text>();
        propertyRightText.text = value;
        var l = propertyRightText.GetComponent<LayoutElement>();
        l.preferredWidth = -1;
        propertyRightText.transform.SetParent(propertyRowT, false);
    }

    /// <summary>
    /// Lays out the grid in two passes over countersSorted. Each Unit or Sniper gets its own row at
    /// column 0, so possessors already have rows before any weapon is placed. Each weapon then
    /// either joins its possessor's row or gets a row of its own after all units.
    /// </summary>
    private void InspectCounters() {
        unitCol = -1;
        unitRow= -1;

        Dictionary<int, int> uiUnitCounterIDToRow = new Dictionary<int, int>();
        Dictionary<int, int> inUnit = new Dictionary<int, int>();

        Hex prevHex = null;


        foreach (var countersSortedKvp in countersSorted) {
            var c = countersSortedKvp.Value;
            if (c.Is(typeof(Unit)) || c.Is(typeof(Sniper))) {
                // A hex divider goes in whenever the hex differs from the previous row's hex;
                // prevHex carries over into the weapon pass, so a standalone weapon gets a divider
                // whenever its hex differs from the last row added.
                if (c.hex != prevHex) {
                    AddHexDivider(c.hex);
                    prevHex = c.hex;
                }
                unitRow++;
                uiUnitCounterIDToRow.Add(c.id, unitRow);
                unitCol = 0;

                AddCounterToUI(c, unitRow, unitCol);
            }
        }

        foreach (var countersSortedKvp in countersSorted) {
            var c = countersSortedKvp.Value;
            if (c.Is(typeof(SupportWeapon))) {
                var sw = (SupportWeapon)c;

                // Joins the possessor's row when the possessor is in the same location and not
                // concealed, or when the possessor is concealed and the GUI actor owns the weapon.
                // && binds tighter than ||, so the location test applies only to the unconcealed
                // case.
                if (sw.isPossessed && ((sw.isPossessedByInfantry.location == sw.location) &&
                    !(sw.isPossessedByInfantry.IsConcealed()) || (sw.isPossessedByInfantry.IsConcealed() &&
                    vM.game.ww2t.guiActor == sw.owner))) {

                    var possBy = sw.isPossessedByInfantry;

                    // How many support weapons have we already added for this unit
                    //   Number of inUnit[id] + 1 ( +1 because first SW is placed on second column (col 1))
                    int col = 1;

                    // inUnit counts the weapons already placed per possessor id: the first goes to
                    // column 1, the second to column 2, and so on, so unit 7 with two weapons gets
                    // counts 1 then 2.
                    if (inUnit.ContainsKey(possBy.id)) {
                        col = inUnit[possBy.id];
                        col++;
                        inUnit[possBy.id] = col;
                    } else {
                        inUnit.Add(possBy.id, col);
                    }
                    // A possessor without a row in this view makes the row lookup throw; the catch
                    // logs it, and the weapon is left out of the grid.
                    try {
                        AddCounterToUI(c, uiUnitCounterIDToRow[possBy.id], col);
                    } catch (System.Exception e) {
                        Debug.Log("Exception 1!!! " + possBy + " " + sw.id + " ");
                        Debug.Log("Exception 2!!! " + possBy.id);
                        Game.DefNull(e);
                    }
                } else {
                    if (c.hex != prevHex) {
                        AddHexDivider(c.hex);
                        prevHex = c.hex;
                    }
                    // Standalone weapons each start a new row at column 0.
                    unitRow++;
                    unitCol = 0;
                    AddCounterToUI(c, unitRow, unitCol);
                }
            }
        }
    }

    /// <summary>
    /// Both Log overloads discard the output.
    /// </summary>
    public override void Log(string output) {
    }

    public override void Log(string output, int logType) {
    }
}
