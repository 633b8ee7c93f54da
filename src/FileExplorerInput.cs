using UnityEngine;

public class FileExplorerInput : MonoBehaviour, InputInterface {
    private InputManager iM;
    private FileExplorerView fileExplorerView;

    private static bool DONT_LOG = false;

    public void SetInputManager(InputManager iM_) {
        iM = iM_;
        }

    public void SetFileExplorerView(FileExplorerView fileExplorerView_) {
        fileExplorerView = fileExplorerView_;
        }

    public void OnPointerEnter(string item) {
        }

    public void OnPointerExit(string item) {
        }

    public void Selected(int ix) {
        fileExplorerView.SelectFile(ix);
        }

    public void Clicked(string item) {
        string filename = fileExplorerView.inputField.text.Trim();
        switch (item) {
            case FileExplorerView.BUTTON_CANCEL:
                iM.ww2t.game.vM.fileInspector.SetActive(false);
                break;
            case FileExplorerView.BUTTON_LOAD:
                Load(filename, "false");
                break;
            case FileExplorerView.BUTTON_LOAD_AUTOSAVE:
                Load(filename, "true");
                break;
            case FileExplorerView.BUTTON_CREATE:
                iM.ww2t.scenarioPlayer.CreateMatch();
                break;
            case FileExplorerView.BUTTON_LOAD_LOG:
                if (filename != string.Empty) {
                    iM.ww2t.game.vM.fileInspector.SetActive(false);
                    iM.ww2t.Do(iM.ww2t.guiActor, "ReadLogFile", new object[]{ filename }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, true);
                    }
                break;
            case FileExplorerView.BUTTON_WRITE_LOG:
                if (filename != string.Empty) {
                    iM.ww2t.game.vM.fileInspector.SetActive(false);
                    iM.ww2t.Do(iM.ww2t.guiActor, "WriteLogFile", new object[]{ filename }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, true);
                    }
                break;
            case FileExplorerView.BUTTON_SAVE_MATCH_AS:
                if (filename != string.Empty) {
                    iM.ww2t.game.vM.fileInspector.SetActive(false);
                    iM.ww2t.Do(WW2T.ACTOR_ENGINE, "SaveMatchAs", new object[]{ filename }, DONT_LOG, true, true);
                    }
                break;
            }
        }

    // The same "Load" buttons serve the map editor, the scenario editor and the scenario player (hotseat or LAN host).
    private void Load(string filename, string fromAutosave) {
        if (filename == string.Empty) {
            return;
            }
        if (iM.ww2t.ww2tmode == WW2TMode.MapEditor) {
            iM.ww2t.Do(WW2T.ACTOR_ENGINE, "LoadMap", new object[]{ filename });
            }
        else if (iM.ww2t.ww2tmode == WW2TMode.ScenarioEditor) {
            iM.ww2t.Do(WW2T.ACTOR_ENGINE, "LoadScenario", new object[]{ filename });
            }
        else if (iM.ww2t.ww2tmode == WW2TMode.ScenarioPlayer) {
            if (iM.ww2t.scenarioPlayer.multiPlayerChoice == Scenario.MULTIPLAYER_TYPE_LAN) {
                iM.ww2t.game.vM.fileInspector.SetActive(false);
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "PlayLANClientOrMaster", new object[]
                    {
                    string.Empty,
                    ScenarioPlayer.MULTIPLAYER_ROLE_MASTER,
                    filename,
                    fromAutosave,
                    "false"
                    });
                }
            else {
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "Play", new object[]{ filename, fromAutosave }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, true);
                }
            }
        }
    }
