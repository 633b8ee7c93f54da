/*
 * Translates keyboard shortcuts and toolbar pointer events into named commands sent to the game
 * object reached through the input manager. Every path reads iM, so SetInputManager must run
 * before Unity's first Update or any toolbar callback. Update polls four keys each frame unless
 * the console input field holds focus. OnPointerEnter turns a button label into a matching
 * "AskCan..." query with the label as its argument, and Clicked turns the same label into the
 * command itself, routed to the engine actor for menu and editor items and to guiActor for in-game
 * actions. Labels are matched by exact, case-sensitive string comparison, so a button's text must
 * equal the strings here character for character.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using UnityEngine.UI;

/// <summary>
/// Apart from the mode checks on the P and Tab shortcuts, the class does no validation of its own.
/// It only chooses the command name, the actor, the argument array and the trailing flags for each
/// call to Do.
/// </summary>
public class ToolBarInput : MonoBehaviour, InputInterface
{
    /// <summary>
    /// Set only through SetInputManager and null until then. Every other method dereferences it, so
    /// using the component before that call throws a NullReferenceException.
    /// </summary>
    private InputManager iM;

    /// <summary>
    /// Holds false and is passed as both the fourth and the sixth argument of every hover query and
    /// of a few engine commands, so changing it changes all of those calls at once.
    /// </summary>
    private static bool DONT_LOG = false;

    /// <summary>
    /// Stores the manager reference. A second call simply replaces it; nothing else is reset.
    /// </summary>
    public void SetInputManager(InputManager iM_)
    {
        iM = iM_;
    }

    /// <summary>
    /// Accepts a view and discards it; nothing in this class reads a toolbar view.
    /// </summary>
    public void SetToolBarView(ToolBarView toolBarView_)
    {
    }

    /// <summary>
    /// Runs each frame. Each key is tested on its own with GetKeyDown, which is true only in the
    /// frame the key goes down, so holding a key fires once. Pressing P and Escape in the same
    /// frame sends both commands, in the order P, Space, Tab, Escape.
    /// </summary>
    void Update()
    {
        {
            // Shortcuts are suppressed while the console field is the selected UI object, so
            // typing a P, a space, Tab or Escape into the console doesn't also act on the game.
            // When nothing is selected, currentSelectedGameObject is null, which differs from the
            // field, so the shortcuts stay live.
            if (EventSystem.current.currentSelectedGameObject != iM.consoleInput.inputField.gameObject)
            {
                if (Input.GetKeyDown(KeyCode.P))
                {
                    // Outside scenario mode, P does nothing.
                    if (iM.ww2t.ww2tmode == WW2TMode.Scenario)
                    {
                        // In hotseat play, when the actor the GUI speaks for isn't the scenario's
                        // current actor, P passes for the other player. Example: hotseat with
                        // guiActor A and scenario.actor B sends PassOtherPlayer; with guiActor B,
                        // or in any non-hotseat match, it sends Pass.
                        if (iM.ww2t.scenarioPlayer.multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_HOTSEAT
                            && iM.ww2t.guiActor != iM.ww2t.scenario.actor)
                        {
                            iM.ww2t.Do(iM.ww2t.guiActor, "PassOtherPlayer");
                        }
                        else
                        {
                            iM.ww2t.Do(iM.ww2t.guiActor, "Pass");
                        }
                    }
                }
                // Space, Tab and Escape are checked independently of the P branch, so they work
                // whatever the mode test above decided.
                if (Input.GetKeyDown(KeyCode.Space))
                {
                    // Space works in every mode and passes no arguments to the view manager.
                    iM.ww2t.game.vM.Display("RemoveTopMostEvent", null);
                }
                if (Input.GetKeyDown(KeyCode.Tab))
                {
                    // Skipped while isTouchDown[0] is set, so Tab is ignored during that press.
                    if (!iM.ww2t.game.gameInput.isTouchDown[0])
                    {
                        // Player switching applies only to hotseat scenario play; any other mode
                        // or multiplayer choice ignores Tab.
                        if (iM.ww2t.ww2tmode == WW2TMode.Scenario
                        && iM.ww2t.scenarioPlayer.multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_HOTSEAT)
                        {
                            // Uses the long form of Do, with DONT_INCREASE_COMMAND_INDEX first and
                            // false, false, true as the trailing flags. The Escape handler below
                            // uses SELECT_COMMAND_INDEX with true, true, false instead, so keep
                            // each set together when editing.
                            iM.ww2t.Do(WW2T.DONT_INCREASE_COMMAND_INDEX, iM.ww2t.guiActor, "SwitchPlayer", null, false, false, true);
                        }
                    }
                }
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    // Escape applies in every mode, including the editors, and sends no argument
                    // array.
                    iM.ww2t.Do(
                        WW2T.SELECT_COMMAND_INDEX,
                        iM.ww2t.guiActor, "DeselectAll", null, true, true, false
                    );
                }
            }
        }
    }
    
    /// <summary>
    /// Runs when the pointer enters a toolbar button. Each recognised label sends an "AskCan..."
    /// query to guiActor with the label itself as the only argument, DONT_LOG in both flag
    /// positions and Net.DONT_SEND_OVER_NETWORK between them. Labels not listed send nothing, and
    /// the tooltip is hidden in OnPointerExit, not here.
    /// </summary>
    public void OnPointerEnter(string item)
    {
        if (item == "Pass")
        {
            // Query names mostly follow the label but not always: "Crawl" asks AskCanLowCrawl,
            // "Break" asks AskCanVoluntaryBreak and "Lock Leader" asks AskCanLockCCSMC. When
            // tracing one, search for the query name rather than the label.
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanPass", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Pass other Player")
        {
            // Pairs with the P shortcut in Update, which picks PassOtherPlayer in hotseat when
            // guiActor differs from scenario.actor.
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanPassOtherPlayer", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Edit Map")
        {
        }
        else if (item == "Edit Scenario")
        {
        }
        else if (item == "Setup Assign Support Weapon")
        {
            // "Edit Map" and "Edit Scenario" above match but send no query, so hovering them does
            // nothing even though Clicked handles them.
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanSetupAssignSW", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Setup Unit")
        {
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanSetupUnit", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "(Un-)Conceal Unit")
        {
            // The label with parentheses and a hyphen must match exactly; the same string is the
            // case in Clicked.
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanConcealUnit", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Create Dummy Unit")
        {
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanCreateDummyUnit", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Remove Dummy Unit")
        {
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanRemoveDummyUnit", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "End Inspection")
        {
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanEndInspection", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Commit Setup")
        {
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanCommitSetup", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Commit Sniper")
        {
            // Sniper labels and query names differ in places: "Commit Sniper" asks
            // AskCanCommitSniperPlacement, and "Skip Check" further down asks
            // AskCanDontCheckSniper.
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanCommitSniperPlacement",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Place Sniper")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanPlaceSniper",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Forfeit & Place Sniper")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanForfeitAndPlaceSniper",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Target Sniper")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanTargetSniper",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Check Sniper")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanCheckSniper",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Skip Check")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanDontCheckSniper",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Move")
        {
            // Among the movement labels, "Declare Assault Move" and "Declare Double Time" drop
            // "Declare" from their query names.
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanMove", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Minimum Move")
        {
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanMinimumMove", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Declare Assault Move")
        {
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanAssaultMove", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Bypass")
        {
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanBypass", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Declare Double Time")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanDoubleTime",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Drop Support Weapon")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanDropSW",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Recover Support Weapon")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanRecoverSW",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Place Demolition Charge")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanPlaceDC",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Repair Support Weapon")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanRepairSW",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Search")
        {
            // "Search" and "Perform Search" are separate queries, matching the separate Search and
            // PerformSearch commands in Clicked.
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanSearch", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Perform Search")
        {
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanPerformSearch", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Mop Up Building")
        {
            // "Mop Up Building" asks AskCanMopUp, the same shortened name Clicked sends as MopUp.
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanMopUp", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Self Rally")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanSelfRally",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Deploy Squad")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanDeploySquad",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Recombine Half Squad")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanRecombineHalfSquad",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Rally")
        {
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanRally", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Rout")
        {
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanRout", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Crawl")
        {
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanLowCrawl", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Break")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanVoluntaryBreak",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Defensive First Fire")
        {
            // "Defensive First Fire" asks AskCanFirstFire, matching the FirstFire command in
            // Clicked.
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanFirstFire",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Final Fire")
        {
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanFinalFire", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Transfer Support Weapon")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanTransferSW",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Prep Fire")
        {
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanPrepFire", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Opportunity Fire")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanOpportunityFire",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Advance Fire")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanAdvanceFire",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Resolve Placed Demolition Charge")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanResolvePlacedDC",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Throw Demolition Charge")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanThrowDC",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Advance")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanAdvance",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Close Combat")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanCloseCombat",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Lock Leader")
        {
            // The query name here, LockCCSMC, is also the base of the LockCCSMC_UI command that
            // Clicked sends for this label.
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanLockCCSMC", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Withdraw from Melee")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanWithdrawFromMelee",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Withdraw from Ambush")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanWithdrawFromAmbush",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Reveal Unit")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanRevealUnit",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Skip Reveal")
        {
            // "Skip Reveal" asks AskCanDontRevealUnit, mirroring the DontRevealUnit command in
            // Clicked.
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanDontRevealUnit",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Turn CA ->")
        {
            // Both turn directions send the same query, and only the label argument, "Turn CA ->"
            // here and "Turn CA <-" below, tells them apart. Clicked sends "cw" or "ccw" instead
            // of the label.
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanTurnCA", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Turn CA <-")
        {
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanTurnCA", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Commit CA")
        {
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanCommitCA", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Abandon Support Weapon")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanAbandonSW",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Place Smoke")
        {
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanPlaceSmoke", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "Disassemble Support Weapon")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanDisassembleSW",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Reassemble Support Weapon")
        {
            iM.ww2t.Do(
                iM.ww2t.guiActor,
                "AskCanReassembleSW",
                new object[] { item },
                DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG
            );
        }
        else if (item == "Street Dash")
        {
            // "Street Dash" asks AskCanDash, matching the Dash command in Clicked.
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanDash", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
        else if (item == "End Phase")
        {
            // This is the last branch, so a label that matches none of them falls through with no
            // call.
            iM.ww2t.Do(iM.ww2t.guiActor, "AskCanEndPhase", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
        }
    }

    /// <summary>
    /// Ignores the label, so leaving any button, recognised or not, hides the tooltip.
    /// </summary>
    public void OnPointerExit(string item)
    {
        iM.ww2t.game.vM.Display("HideTooltip", null);
    }

    /// <summary>
    /// Runs on a button click. Menu, editor and match-start labels go to WW2T.ACTOR_ENGINE, and
    /// in-game actions go to guiActor. An unknown label matches no case and sends nothing, but the
    /// tooltip is still hidden after the switch.
    /// </summary>
    public void Clicked(string item)
    {
        switch (item)
        {
            // End Phase and Pass use the two-argument form of Do with no argument array, the same
            // commands the P shortcut sends.
            case "End Phase":
                iM.ww2t.Do(iM.ww2t.guiActor, "EndPhase");
                break;
            case "Pass":
                iM.ww2t.Do(iM.ww2t.guiActor, "Pass");
                break;
            case "Pass other Player":
                iM.ww2t.Do(iM.ww2t.guiActor, "PassOtherPlayer");
                break;
            case "Edit Map":
                // Editor open and close and the scenario and map commands target the engine actor
                // rather than guiActor, so they don't depend on which player the GUI is showing.
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "OpenMapEditor");
                break;
            case "Exit Map Editor":
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "CloseMapEditor");
                break;
            case "Edit Scenario":
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "OpenScenarioEditor");
                break;
            case "Exit Scenario Editor":
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "CloseScenarioEditor");
                break;
            case "Close Scenario":
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "CloseScenario");
                break;
            case "Select Scenario":
                // Select Scenario, and Select Map below, pass DONT_LOG and
                // Net.DONT_SEND_OVER_NETWORK like the hover queries, unlike the plain two-argument
                // calls around them.
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "SelectScenario", null, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
                break;
            case "Save Scenario":
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "SaveScenario");
                break;
            case "Add Setup Area":
                // Setup area edits pass true in both flag positions, with
                // Net.DONT_SEND_OVER_NETWORK between them.
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "AddSetupArea", null, true, Net.DONT_SEND_OVER_NETWORK, true);
                break;
            case "Remove Setup Area":
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "RemoveSetupArea", null, true, Net.DONT_SEND_OVER_NETWORK, true);
                break;
            case "Assign Setup Cond":
                // The arguments are strings, not integers, so the receiving command gets "0" and
                // "0" as text.
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "AssignSetupCondition", new object[] { "0", "0" }, true, Net.DONT_SEND_OVER_NETWORK, true);
                break;
            case "Select Map":
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "SelectMap", null, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
                break;
            case "Close Map":
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "CloseMap");

                break;
            case "Save Map":
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "SaveMap");
                break;
            case "New Map":
                // New Map's arguments are the strings "5" and "5". AddRoad below mixes
                // Road.TYPE_DIRT with string zeros in the same array.
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "NewMap", new object[] { "5", "5" });
                break;
            case "Add Road":
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "AddRoad", new object[] { Road.TYPE_DIRT, "0", "0" });
                break;
            case "Add Wood":
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "AddWood", new object[] { "0", "0" });
                break;
            case "Add Building":
                // The label "Add Building" sends AddWoodenBuilding with four string arguments.
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "AddWoodenBuilding", new object[] { "1", "0", "0", "1" });
                break;
            case "Rotate":
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "RotateTerrainDefault");
                break;
            case "Remove Location":
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "RemoveLocation");
                break;
            case "Remove Terrain":
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "RemoveTerrain");
                break;
            case "Exit Game":
                // Quits directly instead of sending a command through Do. Application.Quit has no
                // effect when running inside the Unity editor.
                Application.Quit();
                break;
            case "Play Match":
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "OpenScenarioPlayer");
                break;
            case "Hotseat":
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "PlayHotseat");
                break;
            case "LAN (Host)":
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "PlayLANMaster");
                break;
            case "LAN (Client)":
                // Both client entries send PlayLANClientOrMaster with five arguments.
                // ScenarioPlayer.MULTIPLAYER_ROLE_CLIENT is the second, and the two empty strings
                // sit first and third.
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "PlayLANClientOrMaster", new object[]
                {
                    string.Empty,
                    ScenarioPlayer.MULTIPLAYER_ROLE_CLIENT,
                    string.Empty,// hostIP
                    "false",
                    "false"
                });
                break;
            case "LAN (Client sync w/Master)":
                // Differs from the entry above only in the fifth argument, "true" instead of
                // "false".
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "PlayLANClientOrMaster", new object[]
                {
                    string.Empty,
                    ScenarioPlayer.MULTIPLAYER_ROLE_CLIENT,
                    string.Empty,// hostIP
                    "false", // editable
                    "true" /*initial sync*/
                });
                break;
            case "Online":
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "PlayOnline");
                break;
            case "Exit Play":
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "ExitPlay");
                break;
            case "Setup Assign Support Weapon":
                // The setup actions pass true, true, false, the same trailing flags the Escape
                // shortcut uses, while most other game actions use the two-argument form.
                iM.ww2t.Do(iM.ww2t.guiActor, "SetupAssignSW", null, true, true, false);
                break;
            case "Setup Unit":
                iM.ww2t.Do(iM.ww2t.guiActor, "SetupUnit", null, true, true, false);
                break;
            case "(Un-)Conceal Unit":
                iM.ww2t.Do(iM.ww2t.guiActor, "ConcealUnit", null, true, true, false);
                break;
            case "Create Dummy Unit":
                iM.ww2t.Do(iM.ww2t.guiActor, "CreateDummyUnit", null, true, true, false);
                break;
            case "Remove Dummy Unit":
                iM.ww2t.Do(iM.ww2t.guiActor, "RemoveDummyUnit", null, true, true, false);
                break;
            case "End Inspection":
                iM.ww2t.Do(iM.ww2t.guiActor, "EndInspection");
                break;
            case "Commit Setup":
                iM.ww2t.Do(iM.ww2t.guiActor, "CommitSetup");
                break;
            case "Commit Sniper":
                // Command names again differ from labels in places, in step with the hover
                // queries: "Commit Sniper" sends CommitSniperPlacement and "Skip Check" sends
                // DontCheckSniper.
                iM.ww2t.Do(iM.ww2t.guiActor, "CommitSniperPlacement");
                break;
            case "Place Sniper":
                iM.ww2t.Do(iM.ww2t.guiActor, "PlaceSniper");
                break;
            case "Forfeit & Place Sniper":
                iM.ww2t.Do(iM.ww2t.guiActor, "ForfeitAndPlaceSniper");
                break;
            case "Target Sniper":
                iM.ww2t.Do(iM.ww2t.guiActor, "TargetSniper");
                break;
            case "Check Sniper":
                iM.ww2t.Do(iM.ww2t.guiActor, "CheckSniper");
                break;
            case "Skip Check":
                iM.ww2t.Do(iM.ww2t.guiActor, "DontCheckSniper");
                break;
            case "Reveal Unit":
                iM.ww2t.Do(iM.ww2t.guiActor, "RevealUnit");
                break;
            case "Skip Reveal":
                iM.ww2t.Do(iM.ww2t.guiActor, "DontRevealUnit");
                break;
            case "Move":
                iM.ww2t.Do(iM.ww2t.guiActor, "Move");
                break;
            case "Minimum Move":
                iM.ww2t.Do(iM.ww2t.guiActor, "MinimumMove");
                break;
            case "Declare Assault Move":
                iM.ww2t.Do(iM.ww2t.guiActor, "AssaultMove");
                break;
            case "Bypass":
                iM.ww2t.Do(iM.ww2t.guiActor, "Bypass");
                break;
            case "Declare Double Time":
                iM.ww2t.Do(iM.ww2t.guiActor, "DoubleTime");
                break;
            case "Drop Support Weapon":
                iM.ww2t.Do(iM.ww2t.guiActor, "DropSW");
                break;
            case "Recover Support Weapon":
                iM.ww2t.Do(iM.ww2t.guiActor, "RecoverSW");
                break;
            case "Place Demolition Charge":
                iM.ww2t.Do(iM.ww2t.guiActor, "PlaceDC");
                break;
            case "Throw Demolition Charge":
                iM.ww2t.Do(iM.ww2t.guiActor, "ThrowDC");
                break;
            case "Repair Support Weapon":
                iM.ww2t.Do(iM.ww2t.guiActor, "RepairSW");
                break;
            case "Transfer Support Weapon":
                iM.ww2t.Do(iM.ww2t.guiActor, "TransferSW");
                break;
            case "Search":
                iM.ww2t.Do(iM.ww2t.guiActor, "Search");
                break;
            case "Perform Search":
                iM.ww2t.Do(iM.ww2t.guiActor, "PerformSearch");
                break;
            case "Mop Up Building":
                iM.ww2t.Do(iM.ww2t.guiActor, "MopUp");
                break;
            case "Prep Fire":
                iM.ww2t.Do(iM.ww2t.guiActor, "PrepFire");
                break;
            case "Advance Fire":
                iM.ww2t.Do(iM.ww2t.guiActor, "AdvanceFire");
                break;
            case "Resolve Placed Demolition Charge":
                iM.ww2t.Do(iM.ww2t.guiActor, "ResolvePlacedDC");
                break;
            case "Opportunity Fire":
                iM.ww2t.Do(iM.ww2t.guiActor, "OpportunityFire");
                break;
            case "Defensive First Fire":
                iM.ww2t.Do(iM.ww2t.guiActor, "FirstFire");
                break;
            case "Advance":
                iM.ww2t.Do(iM.ww2t.guiActor, "Advance");
                break;
            case "Final Fire":
                iM.ww2t.Do(iM.ww2t.guiActor, "FinalFire");
                break;
            case "Self Rally":
                iM.ww2t.Do(iM.ww2t.guiActor, "SelfRally");
                break;
            case "Rally":
                iM.ww2t.Do(iM.ww2t.guiActor, "Rally");
                break;
            case "Deploy Squad":
                iM.ww2t.Do(iM.ww2t.guiActor, "DeploySquad");
                break;
            case "Recombine Half Squad":
                iM.ww2t.Do(iM.ww2t.guiActor, "RecombineHalfSquad");
                break;
            case "Rout":
                iM.ww2t.Do(iM.ww2t.guiActor, "Rout");
                break;
            case "Crawl":
                iM.ww2t.Do(iM.ww2t.guiActor, "LowCrawl");
                break;
            case "Break":
                iM.ww2t.Do(iM.ww2t.guiActor, "VoluntaryBreak");
                break;
            case "Close Combat":
                // Close Combat and Lock Leader send _UI command variants with the same DONT_LOG
                // and Net.DONT_SEND_OVER_NETWORK flags as the hover queries. Their hover queries
                // are AskCanCloseCombat and AskCanLockCCSMC.
                iM.ww2t.Do(iM.ww2t.guiActor, "CloseCombat_UI", null, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
                break;
            case "Lock Leader":
                iM.ww2t.Do(iM.ww2t.guiActor, "LockCCSMC_UI", null, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
                break;
            case "Withdraw from Melee":
                iM.ww2t.Do(iM.ww2t.guiActor, "WithdrawFromMelee");
                break;
            case "Withdraw from Ambush":
                iM.ww2t.Do(iM.ww2t.guiActor, "WithdrawFromAmbush");
                break;
            case "Add Unit":
                // Add Unit, Remove Counter and Assign SW have click cases but no hover query in
                // OnPointerEnter, and they go to guiActor.
                iM.ww2t.Do(iM.ww2t.guiActor, "AddUnit");
                break;
            case "Remove Counter":
                iM.ww2t.Do(iM.ww2t.guiActor, "RemoveCounter");
                break;
            case "Assign SW":
                iM.ww2t.Do(iM.ww2t.guiActor, "AssignSW");
                break;
            case "Turn CA ->":
                // The direction is sent as "cw" here and "ccw" below, while the hover query for
                // both received the raw label.
                iM.ww2t.Do(iM.ww2t.guiActor, "TurnCA", new object[] { "cw" });
                break;
            case "Turn CA <-":
                iM.ww2t.Do(iM.ww2t.guiActor, "TurnCA", new object[] { "ccw" });
                break;
            case "Commit CA":
                iM.ww2t.Do(iM.ww2t.guiActor, "CommitCA");
                break;
            case "Abandon Support Weapon":
                iM.ww2t.Do(iM.ww2t.guiActor, "AbandonSW");
                break;
            case "Place Smoke":
                iM.ww2t.Do(iM.ww2t.guiActor, "PlaceSmoke");
                break;
            case "Disassemble Support Weapon":
                iM.ww2t.Do(iM.ww2t.guiActor, "DisassembleSW");
                break;
            case "Reassemble Support Weapon":
                iM.ww2t.Do(iM.ww2t.guiActor, "ReassembleSW");
                break;
            case "Street Dash":
                // "Street Dash" sends Dash.
                iM.ww2t.Do(iM.ww2t.guiActor, "Dash");
                break;
        }

        // Runs after every click, including unknown labels and Exit Game, so a tooltip shown on
        // hover doesn't stay up after the button acts.
        iM.ww2t.game.vM.Display("HideTooltip", null);
    }
}
