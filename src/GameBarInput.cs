using UnityEngine;

public class GameBarInput : MonoBehaviour, InputInterface {
    private InputManager iM;
    private GameBarView gameBarView;

    private static bool DONT_LOG = false;

    public void SetInputManager(InputManager iM_) {
        iM = iM_;
    }

    public void SetGameBarView(GameBarView gameBarView_) {
        gameBarView = gameBarView_;
    }

    public void OnPointerEnter(string item) {
        switch (item) {
            case GameBarView.BUTTON_SWITCH_PLAYER:
                iM.ww2t.Do(iM.ww2t.guiActor, "AskCanSwitchPlayer", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
                break;
            case GameBarView.BUTTON_EXIT_PLAY:
                iM.ww2t.Do(iM.ww2t.guiActor, "AskCanExitGame", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
                break;
            case GameBarView.BUTTON_READ_LOG:
                iM.ww2t.Do(iM.ww2t.guiActor, "AskCanReadLogFile", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
                break;
            case GameBarView.BUTTON_WRITE_LOG:
                iM.ww2t.Do(iM.ww2t.guiActor, "AskCanWriteLogFile", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
                break;
            case GameBarView.BUTTON_STOP_LOG:
                iM.ww2t.Do(iM.ww2t.guiActor, "AskCanStopLogFile", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
                break;
            case GameBarView.BUTTON_SAVE_MATCH:
                iM.ww2t.Do(iM.ww2t.guiActor, "AskCanSaveMatch", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
                break;
            case GameBarView.BUTTON_SAVE_MATCH_AS:
                iM.ww2t.Do(iM.ww2t.guiActor, "AskCanSaveMatchAs", new object[] { item }, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, DONT_LOG);
                break;
        }
    }

    public void OnPointerExit(string item) {
        iM.ww2t.game.vM.Display("HideTooltip", null);
    }

    public void Clicked(string item) {
        switch (item) {
            case GameBarView.BUTTON_SWITCH_PLAYER:
                iM.ww2t.Do(WW2T.DONT_INCREASE_COMMAND_INDEX, iM.ww2t.guiActor, "SwitchPlayer", null, false, false, true);
                break;
            case GameBarView.BUTTON_EXIT_PLAY:
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "ExitPlay");
                break;
            case GameBarView.BUTTON_READ_LOG:
                iM.ww2t.game.vM.fileInspector.SetActive(true);
                iM.ww2t.game.vM.Display("EnableLogLoadMenu", new object[] { Game.CONFIG[Game.CONFIG_DIR_LOG] });
                break;
            case GameBarView.BUTTON_WRITE_LOG:
                iM.ww2t.game.vM.fileInspector.SetActive(true);
                iM.ww2t.game.vM.Display("EnableLogWriteMenu", new object[] { Game.CONFIG[Game.CONFIG_DIR_LOG] });
                break;
            case GameBarView.BUTTON_STOP_LOG:
                iM.ww2t.Do(iM.ww2t.guiActor, "StopLogFile", null, DONT_LOG, Net.DONT_SEND_OVER_NETWORK, true);
                break;
            case GameBarView.BUTTON_SAVE_MATCH:
                iM.ww2t.Do(WW2T.ACTOR_ENGINE, "SaveMatch", null, DONT_LOG, true, true);
                break;
            case GameBarView.BUTTON_SAVE_MATCH_AS:
                iM.ww2t.game.vM.fileInspector.SetActive(true);
                iM.ww2t.game.vM.Display("EnableSaveMatchAsMenu", new object[] { Game.CONFIG[Game.CONFIG_DIR_MATCHES] });
                break;
        }

        iM.ww2t.game.vM.Display("HideTooltip", null);
    }
}
