/*
 * Handles a counter dropped onto one close-combat group row. Only when closeCombatAttackView is
 * viewing its own side, it removes the counter's drag visual and sends AssignUnitToCCGroup through
 * ww2t with the attack's location id, this row's index and the unit id, all as strings.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CloseCombatInspectorDropDragHandlerRow : MonoBehaviour, IDropHandler {

	private CloseCombatAttackView closeCombatAttackView;

	private int ix;
	
	private WW2T ww2t;

	public void Initialize (WW2T ww2t_, CloseCombatAttackView closeCombatAttackView_, int ix_) {
        ww2t = ww2t_;
		closeCombatAttackView = closeCombatAttackView_;
		ix = ix_;
		}
	
	public virtual void OnDrop(PointerEventData pointerData) {
		if (closeCombatAttackView.viewingMySide) {
			CloseCombatInspectorDropDragHandlerCounter c = pointerData.pointerDrag.GetComponent<CloseCombatInspectorDropDragHandlerCounter>();

			c.DestroyDragRepresentation();
			Location l = closeCombatAttackView.closeCombatAttack.location;
			ww2t.Do(ww2t.guiActor, "AssignUnitToCCGroup", new object[]{l.id.ToString(), ix.ToString(), c.unit.id.ToString() });
			}
		}
	}
