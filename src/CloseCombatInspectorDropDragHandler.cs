/*
 * Lets the player drag one unit's counter in the close combat view and drop it on another unit's
 * counter, which sends an "AssignSMCToCCMMC" command. While dragging, a copy of the counter sprite
 * follows the mouse and the original is greyed. Initialize must run before any pointer event,
 * because every handler uses the view and view manager.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CloseCombatInspectorDropDragHandlerCounter : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler {

	private CloseCombatAttackView closeCombatAttackView;

	public Unit unit;

	private GameObject dragRepresentation;

    private ViewManager vM;
	
	public void Initialize (ViewManager vM_, CloseCombatAttackView closeCombatAttackView_, Unit unit_) {
        vM = vM_;
		closeCombatAttackView = closeCombatAttackView_;
		unit = unit_;
		}

	public virtual void OnBeginDrag(PointerEventData pointerData) {
		if (closeCombatAttackView.viewingMySide) {
			GameObject counterSprite = closeCombatAttackView.counterSprites[unit.id];
			dragRepresentation = Instantiate(counterSprite) as GameObject;
			counterSprite.GetComponent<SpriteRenderer>().color = Color.grey;
			// The copy is made without a parent, so its local scale equal to the original's world
			// scale gives it the same size on screen.
			dragRepresentation.transform.localScale = counterSprite.transform.lossyScale;
			UpdatePosition();
			}
		}
	
	public virtual void OnDrag(PointerEventData pointerData) {
		if (closeCombatAttackView.viewingMySide) {
			UpdatePosition();
			}
		}

	// OnEndDrag. Let go anywhere: the copy goes and the counter is white again, unless a drop on a counter or row did it.
	public virtual void OnEndDrag(PointerEventData pointerData) {
		if (dragRepresentation != null) {
			DestroyDragRepresentation();
			}
		}

	public void DestroyDragRepresentation() {
		Destroy(dragRepresentation);
		dragRepresentation = null;
		GameObject counterSprite = closeCombatAttackView.counterSprites[unit.id];
		counterSprite.GetComponent<SpriteRenderer>().color = Color.white;
		}
	
	public virtual void OnDrop(PointerEventData pointerData) {
		if (closeCombatAttackView.viewingMySide) {
			// pointerDrag is where the drag began, so that handler owns the copy and is the unit
			// being assigned.
			CloseCombatInspectorDropDragHandlerCounter c = pointerData.pointerDrag.GetComponent<CloseCombatInspectorDropDragHandlerCounter>();

			c.DestroyDragRepresentation();
			Location l = closeCombatAttackView.closeCombatAttack.location;
			// Dragging unit 4 onto unit 9 at location 2 sends "2", "4", "9".
			vM.game.ww2t.Do(vM.game.ww2t.guiActor, "AssignSMCToCCMMC" , new object[]{l.id.ToString(), c.unit.id.ToString(), unit.id.ToString() }); //location id, counter id and others for re-creation.
			}
		}

	private void UpdatePosition() {
		Vector3 pos = vM.uiCamera.ScreenToWorldPoint(Input.mousePosition);
		// The mouse position has z of 0, so keeping the copy's own depth stops it from jumping
		// onto the camera plane.
		pos.z = dragRepresentation.transform.position.z;
		dragRepresentation.transform.position = pos;
		}			
	}
