using UnityEngine;
using UnityEngine.UI;
using System;

// ConsoleInputNew. The console's input field: a submitted line "Action arg1 arg2 ..." is the GUI player's command.
public class ConsoleInputNew : MonoBehaviour, InputInterface {
  public InputField inputField;

  private InputManager iM;

  void Awake() {
    inputField = GetComponent<InputField>();
    inputField.onEndEdit.AddListener(Submit);
  }

  public void SetInputManager(InputManager iM_) {
    iM = iM_;
  }

  public void SetConsoleView(ConsoleViewNew consoleView) {
  }

  public void Deactivate() {
    inputField.DeactivateInputField();
  }

  private void Submit(string line) {
    string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length > 0) {
      string[] paras = new string[words.Length - 1];
      Array.Copy(words, 1, paras, 0, paras.Length);
      if (words[0].StartsWith("Select") || words[0] == "DeselectAll") {
        iM.ww2t.Do(WW2T.SELECT_COMMAND_INDEX, iM.ww2t.guiActor, words[0], paras, true, true, true);
      } else {
        iM.ww2t.Do(iM.ww2t.guiActor, words[0], paras);
      }
    }
    inputField.text = string.Empty;
    inputField.ActivateInputField();
  }

  public void OnPointerEnter(string item) {
  }

  public void OnPointerExit(string item) {
  }
}
