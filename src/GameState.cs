/*
 * Holds settings that outlive scene loads: a persisted launch counter, a language index chosen
 * from the system language, and the current game mode.
 */
using UnityEngine;

public class GameState : MonoBehaviour {

  public int startupCounter;
  public int lang; // language
  public GameMode gameMode = GameMode.None;

  public Game game;

  private bool isInitialized;

  void Awake() {
    DontDestroyOnLoad(gameObject);
    if (!isInitialized) {
      // Reads, increments and writes back the PlayerPrefs launch count, so the first launch yields
      // 1.
      startupCounter = PlayerPrefs.GetInt("startupCounter", 0);
      startupCounter++;
      PlayerPrefs.SetInt("startupCounter", startupCounter);
      SetupDialogs();

      switch (Application.systemLanguage) {
        case SystemLanguage.Catalan: lang = 6; break;
        case SystemLanguage.French: lang = 5; break;
        case SystemLanguage.Italian: lang = 4; break;
        case SystemLanguage.Japanese: lang = 8; break;
        case SystemLanguage.Korean: lang = 9; break;
        case SystemLanguage.Portuguese: lang = 3; break;
        case SystemLanguage.Russian: lang = 7; break;
        case SystemLanguage.Spanish: lang = 6; break;
        case SystemLanguage.German: lang = 1; break;
        case SystemLanguage.Chinese: lang = 2; break;
        default: lang = 0; break;
      }
    }
    isInitialized = true;
  }

  public void Initialize(Game g) {
    // Called from Game.Initialize; it sets sound on and music off on every call, regardless of
    // stored PlayerPrefs values.
    game = g;
    game.isSoundOn = true;
    game.isMusicOn = false;
  }

  private void SetupDialogs() {
  }
}
