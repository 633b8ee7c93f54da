using UnityEngine;

public class LANSelectInput : MonoBehaviour, InputInterface
{
    private InputManager iM;
    private LANSelectView lanSelectView;

    void Awake()
    {
        lanSelectView = GetComponent<LANSelectView>();
    }

    public void SetInputManager(InputManager iM_)
    {
        iM = iM_;
    }

    public void SelectAttacker()
    {
        lanSelectView.Select(Scenario.SCENARIO_ATTACKER);
    }

    public void SelectDefender()
    {
        lanSelectView.Select(Scenario.SCENARIO_DEFENDER);
    }

    public void Clicked(string item)
    {
        switch (item)
        {
            case LANSelectView.BUTTON_OK:
                iM.ww2t.scenarioPlayer.attackerOrDefenderChoice = lanSelectView.playerTypeSelected;
                gameObject.SetActive(false);
                break;
            case LANSelectView.BUTTON_CANCEL:
                gameObject.SetActive(false);
                break;
        }
    }

    public void OnPointerEnter(string item)
    {
    }

    public void OnPointerExit(string item)
    {
    }
}
