using UnityEngine;

// InputManager. Hands the inputs of the game's panels the engine, and creates the map's input.
public class InputManager {
  public Game game;
  public GameInput gameInput;
  public WW2T ww2t;
  public ConsoleInputNew consoleInput;

  private MapInput mapInput;

  public InputManager(Game game_, GameInput gameInput_, WW2T ww2t_) {
    game = game_;
    gameInput = gameInput_;
    ww2t = ww2t_;
  }

  public void AddInput(InputInterface input) {
    input.SetInputManager(this);
    if (input is ConsoleInputNew) {
      consoleInput = (ConsoleInputNew)input;
    }
  }

  public void ExecuteCommand(Command c) {
    ww2t.Do(c.index, c.actor, c.action, c.methodParametersOnly, c.isLogged, c.doSendOverNetwork, c.isShownInLog);
  }

  public MapInput CreateMapInput() {
    mapInput = game.CreateMapInput();
    mapInput.SetInputManager(this);
    mapInput.SetGameInput(gameInput);
    return mapInput;
  }

  public void DestroyMapInput() {
    if (mapInput != null) {
      Object.Destroy(mapInput.gameObject);
      mapInput = null;
    }
  }
}
