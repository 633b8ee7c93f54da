using UnityEngine;

// GameInput. The pointer state of this frame: index 0 is the primary pointer, 1 the secondary.
public class GameInput : MonoBehaviour {
  public Vector2[] touchPosition = new Vector2[2];
  public Vector2[] touchPositionDelta = new Vector2[2];
  public bool[] isTouchDown = new bool[2];
  public bool[] wasTouchDown = new bool[2];

  void Update() {
    for (int i = 0; i < 2; i++) {
      wasTouchDown[i] = Input.GetMouseButton(i) && !Input.GetMouseButtonDown(i);
      isTouchDown[i] = Input.GetMouseButtonDown(i);
      touchPositionDelta[i] = (Vector2)Input.mousePosition - touchPosition[i];
      touchPosition[i] = Input.mousePosition;
    }
  }
}
