using UnityEngine;
using UnityEngine.UI;

public class ScenarioDescriptionDialogView : AbstractView
    {
    private ScenarioDescriptionDialogInput input;
    private Text descriptionText;
    private Text victoryConditionsText;
    private Button closeButton;

    private void Awake() {
        descriptionText = transform.Find("Dialog/Description").GetComponent<Text>();
        victoryConditionsText = transform.Find("Dialog/Victory Conditions").GetComponent<Text>();
        closeButton = transform.Find("Dialog/Close").GetComponent<Button>();
        closeButton.GetComponentInChildren<Text>().text = "Close";
        }

    public void SetInput(ScenarioDescriptionDialogInput input_) {
        input = input_;
        closeButton.onClick.AddListener(() => input.Clicked("CLOSE"));
        }

    public void EnableScenarioDescriptionDialogView(string description, string victoryConditions) {
        descriptionText.text = description;
        victoryConditionsText.text = victoryConditions;
        vM.Log(description);
        vM.Log(victoryConditions);
        }

    public override void Log(string output) {
        }

    public override void Log(string output, int logType) {
        }
    }
