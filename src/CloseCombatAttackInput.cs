/*
 * Turns clicks in the close combat inspector into game commands and inspector refreshes.
 * Game.Initialize must call SetInputManager and SetView before any button handler runs, because
 * each handler dereferences both.
 */
using UnityEngine;

public class CloseCombatAttackInput : MonoBehaviour, InputInterface {
  private InputManager iM;
  private CloseCombatAttackView inspectorView;

  public void AttackButtonClicked(int row) {
    Hex toHex = inspectorView.closeCombatAttack.location.hex;
    string toLocationType = inspectorView.closeCombatAttack.location.type;

    // Every argument goes as a string: the target hex's x and y, its location type and the clicked
    // row, all read from the close combat currently shown.
    iM.ww2t.Do(iM.ww2t.guiActor, "SwitchCCAttackMode", toHex.x.ToString(), toHex.y.ToString(), toLocationType, row.ToString());
  }

  public void InspectAttacker() {
    inspectorView.InspectCloseCombat(iM.ww2t.guiActor, iM.ww2t.scenario.attacker);
  }

  public void InspectDefender() {
    inspectorView.InspectCloseCombat(iM.ww2t.guiActor, iM.ww2t.scenario.defender);
  }

  //#########################################################################
  //################# InputInterface Implementation #########################
  //#########################################################################

  public void SetInputManager(InputManager iM_) {
    iM = iM_;
  }
  public void SetView(CloseCombatAttackView aV) {
    inspectorView = aV;
  }

  public void OnPointerEnter(string item) {
  }

  public void OnPointerExit(string item) {
  }
}
