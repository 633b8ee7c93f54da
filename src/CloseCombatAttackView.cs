using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class CloseCombatAttackView : AbstractView {
	
    public CloseCombatAttack closeCombatAttack;
    public GameObject counterRowPrefab;
    public GameObject counterColPrefab;
    public GameObject smcCounterColPrefab;
    public GameObject uiSpriteMaskPrefab;
    public Dictionary<KeyPair, int> attackerCounterRowsColsToID;
    public Dictionary<KeyPair, int> defenderCounterRowsColsToID;

    static float INFANTRY_SCALE = 0.4f;

    //Which side are we viewing tonight?
    string currentViewSide;

    //Support for player handling
    Transform uiSpriteMask;
    InputManager inputManager; 
    CloseCombatAttackInput closeCombatAttackInput;
    Transform content;

    List<Text> uiOddsRows;
    List<Button> uiAttackButtonRows;
    List<Transform> uiCounterRows; //the whole row
    
    //Attacker counters
    List<Transform> uiCounterRowsAttacker; //the column
    List<List<Image>> uiCounterColsAttacker; //potentially individual image holders for each row.col of counters    
    //Defender counters
    List<Transform> uiCounterRowsDefender; //the column
    List<List<Image>> uiCounterColsDefender; //potentially individual image holders for each row.col of counters    

    public Dictionary<int, GameObject> counterSprites;
    List<SortedList<int, Unit>> countersSortedAttacker; //ordered list of CCT rows, with columns sorted with CCT sorting criteria, unit ID. Assumed to never change since we have no reordering capability
    List<SortedList<int, Unit>> countersSortedDefender; //same for defender
    Dictionary<int, KeyPair> attackerCounterIDToRowsCols; //unitID to its position on board
    Dictionary<int, bool> attackerCounterIsSelected;
    Dictionary<int, KeyPair> defenderCounterIDToRowsCols; //unitID to its position on board
    Dictionary<int, bool> defenderCounterIsSelected;

    //Buttons
    Button inspectAttackerButton;
    Button inspectDefenderButton;
    Text ambushStatusAttacker;
    Text ambushStatusDefender;
    int unitCol; //index col in the for loop
    int unitRow; //index row in the for loop
    public bool viewingMySide;

    public override void IsInitialized() {
        base.IsInitialized();

        string baseName = "Canvas/Layout/Center/Center/Spacer/Close Combat Inspector/Divider/Counters Background";
        content = GameObject.Find(baseName + "/Scroll Rect CC Inspector/Scroll Rect Content").transform;

        //these should share a parent
        Transform inspectA = GameObject.Find("Canvas/Layout/Center/Center/Spacer/Close Combat Inspector/Toggle Buttons/Button Attacker").transform;
        inspectAttackerButton = inspectA.GetComponent<Button>();
        inspectAttackerButton.onClick.AddListener(() => { closeCombatAttackInput.InspectAttacker(); });

        Transform inspectD = GameObject.Find("Canvas/Layout/Center/Center/Spacer/Close Combat Inspector/Toggle Buttons/Button Defender").transform;
        inspectDefenderButton = inspectD.GetComponent<Button>();
        inspectDefenderButton.onClick.AddListener(() => { closeCombatAttackInput.InspectDefender(); });
        inspectAttackerButton.interactable = false;
        inspectDefenderButton.interactable = false;

        string baseNameAmbush = "Canvas/Layout/Center/Center/Spacer/Close Combat Inspector/Ambush Status";
        ambushStatusAttacker = GameObject.Find(baseNameAmbush + "/Ambush Status Text Attacker").GetComponent<Text>();
        ambushStatusDefender = GameObject.Find(baseNameAmbush + "/Ambush Status Text Defender").GetComponent<Text>();

        Setup();
    }

    public void SetInput(CloseCombatAttackInput aI) {
        closeCombatAttackInput = aI;
    }

    private void Setup() {
        uiCounterRows = new List<Transform>();
        uiOddsRows = new List<Text>();
        uiAttackButtonRows = new List<Button>();
        uiCounterRowsAttacker = new List<Transform>();
        uiCounterColsAttacker = new List<List<Image>>();
        uiCounterRowsDefender = new List<Transform>();
        uiCounterColsDefender = new List<List<Image>>();
        attackerCounterRowsColsToID = new Dictionary<KeyPair, int>();
        attackerCounterIDToRowsCols = new Dictionary<int, KeyPair>();
        attackerCounterIsSelected = new Dictionary<int, bool>();
        defenderCounterRowsColsToID = new Dictionary<KeyPair, int>();
        defenderCounterIDToRowsCols = new Dictionary<int, KeyPair>();
        defenderCounterIsSelected = new Dictionary<int, bool>();

        counterSprites = new Dictionary<int, GameObject>();
        countersSortedAttacker = new List<SortedList<int, Unit>>();
        countersSortedDefender = new List<SortedList<int, Unit>>();
    }

    private void Reset() {
        foreach (Transform ui in uiCounterRows) {
            Destroy(ui.gameObject);
        }

        uiCounterRows.Clear();
        uiOddsRows.Clear();
        uiAttackButtonRows.Clear();
        currentViewSide = string.Empty;
        viewingMySide = true;

        //attacker
        attackerCounterIDToRowsCols.Clear();
        attackerCounterIsSelected.Clear();
        attackerCounterRowsColsToID.Clear();
        uiCounterRowsAttacker.Clear();
        uiCounterColsAttacker.Clear();
        countersSortedAttacker.Clear();

        //defender
        defenderCounterIDToRowsCols.Clear();
        defenderCounterIsSelected.Clear();
        defenderCounterRowsColsToID.Clear();
        uiCounterRowsDefender.Clear();
        uiCounterColsDefender.Clear();
        countersSortedDefender.Clear();

        AddUICounterRow();

        inspectAttackerButton.interactable = false;
        inspectDefenderButton.interactable = false;

        foreach (KeyValuePair<int, GameObject> counter in counterSprites) {
            Destroy(counter.Value);
        }

        counterSprites.Clear();

        if (uiSpriteMask == null) {
            SetupSpriteMask();
        }
    }

    private void SetupSpriteMask() {
        string baseName = "Canvas/Layout/Center/Center/Spacer/Close Combat Inspector/Divider/Counters Background";
        Transform scrollrect = GameObject.Find(baseName + "/Scroll Rect CC Inspector").transform;

        RectTransform sr = scrollrect.GetComponent<RectTransform>();
        Vector3[] corners = new Vector3[4];
        sr.GetWorldCorners(corners);// Get the corners in world space
        float width = corners[2].x - corners[0].x;
        float height = corners[2].y - corners[0].y;

        uiSpriteMask = Instantiate(uiSpriteMaskPrefab).transform;
        uiSpriteMask.localScale = new Vector3(width / uiSpriteMask.GetComponent<Renderer>().bounds.size.x, height / uiSpriteMask.GetComponent<Renderer>().bounds.size.y, 1f);
        uiSpriteMask.parent = scrollrect;
        uiSpriteMask.localPosition = Vector3.zero;
    }

    public void RefreshCCView(Location l) {
        InspectCloseCombat(l, vM.game.ww2t.guiActor, currentViewSide);
    }

    //Our version: Refreshing is based on select/deselect of locations, but will not proceed for incorrect mode/phase
    public void SelectLocation(Location l, string actor) {
        if (vM.game.ww2t.ww2tmode == WW2TMode.Scenario && vM.game.ww2t.scenario.phaseName == Scenario.PHASE_NAME_CLOSE_COMBAT && actor == vM.game.ww2t.guiActor) {
            InspectCloseCombat(l, actor, actor);
        }
    }

    public void DeselectLocation(Location l, string actor) {
        if (vM.game.ww2t.ww2tmode == WW2TMode.Scenario && vM.game.ww2t.scenario.phaseName == Scenario.PHASE_NAME_CLOSE_COMBAT && actor == vM.game.ww2t.guiActor) {
            UninspectCloseCombat(l, actor);
        }
    }

    //This refreshing happens more directly via RefreshCCView()
    public void SwitchPlayer() {
        if (vM.game.ww2t.scenario.phaseName == Scenario.PHASE_NAME_CLOSE_COMBAT) {
            vM.closeCombatInspector.SetActive(false);
        }
    }

    private void UninspectCloseCombat(Location l, string actor) {
        if (vM.game.ww2t.scenario.IsCloseCombatAttackLocation(l)) {
            vM.closeCombatInspector.SetActive(false);
        }
    }

    public void InspectCloseCombat(string actor, string viewSide) {
        if (closeCombatAttack != null) {
            InspectCloseCombat(closeCombatAttack.location, actor, viewSide);
        }
    }

    //Redrawing the close combat attack from that location
    private void InspectCloseCombat(Location l, string actor, string viewSide) {
        if (vM.game.ww2t.scenario.IsCloseCombatAttackLocation(l)) {
            CloseCombatAttack cCAttack = vM.game.ww2t.scenario.GetCloseCombatAttack(l);
            InspectCloseCombatAttack(cCAttack, actor, viewSide);

            if (currentViewSide == vM.game.ww2t.scenario.attacker) {
                inspectAttackerButton.interactable = false;
                inspectDefenderButton.interactable = true;
            } else {
                inspectAttackerButton.interactable = true;
                inspectDefenderButton.interactable = false;
            }

            if (currentViewSide == vM.game.ww2t.scenario.attacker) {
                ShowCloseCombatOdds(cCAttack.attackerCCTColumns, cCAttack.attackerGroupsOfAttacker, cCAttack.defenderGroupsOfAttacker);
            } else {
                ShowCloseCombatOdds(cCAttack.defenderCCTColumns, cCAttack.defenderGroupsOfDefender, cCAttack.attackerGroupsOfDefender);
            }
        }
    }
      
    private void InspectCloseCombatAttack(CloseCombatAttack closeCombatAttack_, string actor, string viewSide) {
        closeCombatAttack = closeCombatAttack_;
        vM.closeCombatInspector.SetActive(true);
        Reset();

        //We dont know which view we start on; if we start on defender (from derived type change), need to flip sides
        if (string.IsNullOrEmpty(viewSide)) {
            viewSide = actor;
        }

        if (actor != viewSide) {
            viewingMySide = false;
        }

        currentViewSide = viewSide;
        ambushStatusAttacker.text = "No Ambush";
        ambushStatusDefender.text = "No Ambush";

        if (closeCombatAttack.sideWithAmbushStatus == vM.game.ww2t.scenario.attacker) {
            ambushStatusAttacker.text = "Has Ambush status";
        } else if (closeCombatAttack.sideWithAmbushStatus == vM.game.ww2t.scenario.defender) {
            ambushStatusDefender.text = "Has Ambush status";
        }

        //For each side, we create Unit lists per row in CCT.
        List<CloseCombatAttackGroup> groupsOfCurrentAttacker;
        List<CloseCombatAttackGroup> groupsOfCurrentDefender;
        if (viewSide == vM.game.ww2t.scenario.attacker) {
            groupsOfCurrentAttacker = closeCombatAttack.attackerGroupsOfAttacker;
            groupsOfCurrentDefender = closeCombatAttack.defenderGroupsOfAttacker;
        } else {
            groupsOfCurrentAttacker = closeCombatAttack.attackerGroupsOfDefender;
            groupsOfCurrentDefender = closeCombatAttack.defenderGroupsOfDefender;
        }

        //In this loop, we create sorted lists of every CCT row for attacker
        //We put in a comparer that allows duplicates, since our comparer just determines position, not a genuine ordering. Even total ordering is dependent on unitID at bottom.
        foreach (CloseCombatAttackGroup rowAttacker in groupsOfCurrentAttacker) {
            countersSortedAttacker.Add(new SortedList<int, Unit>(new DuplicateKeyComparerHighToLow<int>()));
            foreach (Unit u in rowAttacker.units) {
                AddUnit(u, countersSortedAttacker[countersSortedAttacker.Count - 1]); //put in the 0th one first; index is count-1
            }
        }

        //Add the units themselves, which were added to the sprites in Addunit
        InspectCloseCombatAttack(countersSortedAttacker, uiCounterRowsAttacker, uiCounterColsAttacker,
            attackerCounterIDToRowsCols, attackerCounterRowsColsToID, content);

        foreach (CloseCombatAttackGroup rowAttacker in groupsOfCurrentDefender) {
            countersSortedDefender.Add(new SortedList<int, Unit>(new DuplicateKeyComparerHighToLow<int>()));
            foreach (Unit u in rowAttacker.units) {
                AddUnit(u, countersSortedDefender[countersSortedDefender.Count - 1]); //put in the 0th one first; index is count-1
            }
        }

        //Add the units themselves, which were added to the sprites in Addunit
        InspectCloseCombatAttack(countersSortedDefender, uiCounterRowsDefender, uiCounterColsDefender,
            defenderCounterIDToRowsCols, defenderCounterRowsColsToID, content);
    }

    private void ShowCloseCombatOdds(List<int> cctColumns, List<CloseCombatAttackGroup> attackerGroups, List<CloseCombatAttackGroup> defenderGroups) {
        for (int i = 0; i < attackerGroups.Count; i++) {
            //for each row in CCT display:
            //1. Attacking status or not
            //2. Odd values or not
            //3. Don't Attack button or Attack Button or Dash
            if (attackerGroups[i].isAttacking) {
                uiOddsRows[i].text = CloseCombatRule.ODDS_NAMES[cctColumns[i]];
                if (viewingMySide) {
                    uiAttackButtonRows[i].interactable = true;
                } else {
                    uiAttackButtonRows[i].interactable = false;
                }
                uiAttackButtonRows[i].GetComponentInChildren<Text>().text = "Don't attack";
                uiCounterRowsAttacker[i].GetComponent<Image>().color = Color.white; //always show units that were attacking as being "in the color", in their CCT rows
                uiCounterRowsDefender[i].GetComponent<Image>().color = Color.white; //always show units that were attacking as being "in the color", in their CCT rows

            } else {
                uiOddsRows[i].text = "-";
                uiCounterRowsAttacker[i].GetComponent<Image>().color = Color.grey;
                uiCounterRowsDefender[i].GetComponent<Image>().color = Color.grey;

                //only show row buttons for rows that can be attacked
                if (i < defenderGroups.Count && defenderGroups[i].units.Count > 0) {
                    if (viewingMySide) {
                        uiAttackButtonRows[i].interactable = true;
                    } else {
                        uiAttackButtonRows[i].interactable = false;
                    }
                    uiAttackButtonRows[i].GetComponentInChildren<Text>().text = "Attack";
                } else {
                    uiAttackButtonRows[i].interactable = false;
                    uiAttackButtonRows[i].GetComponentInChildren<Text>().text = "-";
                }
            }
        }
    }

    //Create sprite and store reference. Counter isnt an object but a UI view button, so we make the game object in the view to be used as their sprite
    private void AddUnit(Unit u, SortedList<int, Unit> countersSorted) {
        float s = INFANTRY_SCALE; //scale ui slightly smaller than in-map units
        countersSorted.Add(closeCombatAttack.GetSorting(u), u);

        int i = 0;
        GameObject go = vM.spriteManager.CreateCounterSprite(Game.LAYER_MASK_UI, Game.SORTING_LAYER_DEFAULT, u, Vector3.zero, vM.game.spriteMaterials[1], vM.game.spriteMaterials[4], false, ref i);
        if (u.isKIA) {
            SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
            sr.color = Color.red;
        }
        go.transform.localScale *= s;
        go.transform.parent = transform;
        counterSprites.Add(u.id, go);
    }

    //Shows or hides the highlight of an attacker counter's image holder depending on its selection state.
    private void SetHighlightImage(Counter c) {
        Image i = uiCounterColsAttacker[attackerCounterIDToRowsCols[c.id].x][attackerCounterIDToRowsCols[c.id].y];
        Color cOrigin = i.color;
        if (attackerCounterIsSelected[c.id]) { //highlight means make it totally visible
            i.color = new Color(cOrigin.r, cOrigin.g, cOrigin.b, 1);
        } else {
            i.color = new Color(cOrigin.r, cOrigin.g, cOrigin.b, 0);
        }
    }

    //This is the instantiation of a sprite->view element; first instantiate whole column with its image prefabs...
    private void AddCounterToUI(Unit u, int row, int col, List<Transform> uiCounterRowsPlayer, List<List<Image>> uiCounterCols, Dictionary<int, KeyPair> counterIDToRowsCols, Dictionary<KeyPair, int> counterRowsColsToID, Transform content) {
        KeyPair rowCol = new KeyPair(row, col);

        //We don't know how many rows we'll have until we're looping here...
        if (uiCounterRows.Count - 1 == row) { //-1 because index starts at 0
            AddUICounterRow();
        }

        AddUICounterCol(rowCol, uiCounterRowsPlayer, uiCounterCols, u);

        //...then second, now that column is instantiated, reparent the existing sprite
        counterSprites[u.id].transform.parent = uiCounterCols[row][col].transform;
        counterSprites[u.id].transform.localPosition = Vector3.zero;

        //Finally, hash u.id to row & col in view for just this player. This is the key/value tuple, to enable clicking functions later
        counterRowsColsToID.Add(rowCol, u.id);
        counterIDToRowsCols[u.id] = rowCol;
    }

    private void AddUICounterRow() {
        GameObject uiCounterRow = Instantiate(counterRowPrefab); //we need to Destroy/Instantiate, or keep a column and children hidden in a row
        uiCounterRows.Add(uiCounterRow.transform);
        uiCounterRow.transform.SetParent(content, false);

        Transform counterColAttacker = uiCounterRow.transform.FindChild("Column Attacker");
        CloseCombatInspectorDropDragHandlerRow dragHandlerRowAttacker = counterColAttacker.GetComponent<CloseCombatInspectorDropDragHandlerRow>();
        dragHandlerRowAttacker.Initialize(vM.game.ww2t, this, uiCounterRowsAttacker.Count);
        uiCounterRowsAttacker.Add(counterColAttacker);

        uiCounterColsAttacker.Add(new List<Image>());

        if (viewingMySide) {
            counterColAttacker.GetComponent<Image>().color = Color.grey; //goes green on "Is Selected" for something else
        } else {
            counterColAttacker.GetComponent<Image>().color = Color.black; //goes green on "Is Selected" for something else
        }

        //Defender needs this too
        Transform counterColDefender = uiCounterRow.transform.FindChild("Column Defender");
        CloseCombatInspectorDropDragHandlerRow dragHandlerRowDefender = counterColDefender.GetComponent<CloseCombatInspectorDropDragHandlerRow>();
        dragHandlerRowDefender.Initialize(vM.game.ww2t, this, uiCounterRowsDefender.Count);
        uiCounterRowsDefender.Add(counterColDefender);

        uiCounterColsDefender.Add(new List<Image>());

        if (viewingMySide) {
            counterColDefender.GetComponent<Image>().color = Color.grey; //goes green on "Is Selected" for something else
        } else {
            counterColDefender.GetComponent<Image>().color = Color.black; //goes green on "Is Selected" for something else
        }

        Text odds = uiCounterRow.transform.FindChild("Column Info/Odds").GetComponent<Text>();
        odds.text = "-";
        uiOddsRows.Add(odds);

        Button attackButton = uiCounterRow.transform.FindChild("Column Info/Button").GetComponent<Button>();
        int i = uiCounterRows.Count - 1;
        attackButton.onClick.AddListener(() => { closeCombatAttackInput.AttackButtonClicked(i); });
        attackButton.interactable = false;
        attackButton.GetComponentInChildren<Text>().text = "-";
        uiAttackButtonRows.Add(attackButton);
    }

    private void AddUICounterCol(KeyPair rowCol, List<Transform> uiCounterRowsPlayer, List<List<Image>> uiCounterCols, Unit u) {
        GameObject uiCounterCol;
        Image imgHolder;
        Color color;
        if (u.Is(typeof(SMC))) {
            SMC smc = (SMC)u;
            uiCounterCol = Instantiate(smcCounterColPrefab); //we need to Destroy/Instantiate, or keep a column and children hidden in a row
            imgHolder = uiCounterCol.transform.FindChild("SMC").GetComponent<Image>();
            if (closeCombatAttack.smcToMMC[smc] != null) {
                Image LockButAndStatus = uiCounterCol.transform.FindChild("LockStatus").GetComponent<Image>();
                LockButAndStatus.sprite = vM.spriteManager.uiSprites[SpriteManager.UI_SMC_LOCKED];
            }
            if ((u.owner == vM.game.ww2t.scenario.attacker && closeCombatAttack.attackerSMCLocked)) {
                color = Color.red;
                imgHolder.color = new Color(color.r, color.g, color.b, 1f);
            } else if ((u.owner == vM.game.ww2t.scenario.defender && closeCombatAttack.defenderSMCLocked)) {
                color = Color.red;
                imgHolder.color = new Color(color.r, color.g, color.b, 1f);
            } else {
                color = imgHolder.color;
                imgHolder.color = new Color(color.r, color.g, color.b, 0f); //using TRANSPARENT, since we don't display Unselected state
            }

        } else {
            uiCounterCol = Instantiate(counterColPrefab); //we need to Destroy/Instantiate, or keep a column and children hidden in a row
            imgHolder = uiCounterCol.GetComponent<Image>();
            color = imgHolder.color;
            imgHolder.color = new Color(color.r, color.g, color.b, 0f); //using TRANSPARENT, since we don't display Unselected state
        }

        CloseCombatInspectorDropDragHandlerCounter dragHandlerCounter = uiCounterCol.GetComponentInChildren<CloseCombatInspectorDropDragHandlerCounter>();
        dragHandlerCounter.Initialize(vM, this, u);

        RectTransform r = uiCounterCol.GetComponent<RectTransform>();
        r.SetParent(uiCounterRowsPlayer[rowCol.x], false); //false means don't auto-set to zero, since you'll do it manually
        uiCounterCols[rowCol.x].Add(imgHolder);
    }

    //This function MUST be called to create ui view counters for buttons to hook into in the future, since otherwise there's nothing to put the instantiated sprite in.
    private void InspectCloseCombatAttack(List<SortedList<int, Unit>> countersSorted, List<Transform> uiCounterRowsPlayer, List<List<Image>> uiCounterCols, Dictionary<int, KeyPair> counterIDToRowsCols, Dictionary<KeyPair, int> counterRowsColsToID, Transform content) {
        unitRow = -1;
        foreach (SortedList<int, Unit> rowUnits in countersSorted) {
            unitCol = -1;
            unitRow++;
            foreach (KeyValuePair<int, Unit> pair in rowUnits) {
                Unit u = pair.Value;
                unitCol++;
                AddCounterToUI(u, unitRow, unitCol, uiCounterRowsPlayer, uiCounterCols, counterIDToRowsCols, counterRowsColsToID, content);
            }
        }
    }

    //View Display functions
    public override void Log(string output) { }
    public override void Log(string output, int logType) { }
}
