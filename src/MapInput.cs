/*
 * Each frame, when the pointer is not over a UI element, this component casts a ray from touch
 * position 0 into the map, moves the hex, hex-side, hex-vertex and counter cursors on the MapView
 * to match the hit, and turns touch-downs into selection or inspect commands through iM.ww2t.Do.
 * It then handles WASD panning, Y/Z/X zoom, dragging with touch 1 and mouse-wheel zoom, keeping a
 * running cameraMove offset and a target cameraZoom. SetInputManager, SetMapAndView and
 * SetGameInput must all run before the first Update, because Update uses iM, mapView and gameInput
 * without null checks.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MapInput: MonoBehaviour, InputInterface
    {
    private InputManager iM;
    private MapView mapView;
    private GameInput gameInput;
    /// <summary>
    /// Camera offset applied each frame while a key is held. A key press sets one axis, and a key
    /// release zeroes that axis only if it still points that key's way, so releasing A while D is
    /// driving the camera does not stop it.
    /// </summary>
    private Vector3 cameraMove;
    /// <summary>
    /// Target orthographic size, kept within [CAMERA_MAX_ZOOM, CAMERA_MIN_ZOOM] by every change
    /// below.
    /// </summary>
    private float cameraZoom;
    private Vector2 lastMouseDownPosition;
    private bool isMouseDown;

    /// <summary>
    /// Multiplied by cameraZoom, so a pan step covers the same share of the view at any zoom: 0.025
    /// * 500 = 12.5 world units per frame, and 0.025 * 50 = 1.25.
    /// </summary>
    private static float SCROLL_SPEED = 0.025f;
    private static float ZOOM_SPEED = 2f;
    private static float ZOOM_SPEED_MOUSE = 4f;
    /// <summary>
    /// MIN_ZOOM is the larger orthographic size (furthest out) and MAX_ZOOM the smaller, so Clamp
    /// takes them in the order (MAX, MIN). MIN_ZOOM also serves as the raycast distance.
    /// </summary>
    private static float CAMERA_MIN_ZOOM = 500f;
    private static float CAMERA_MAX_ZOOM = 50f;
    /// <summary>
    /// These are bit masks built from layer numbers. The same Game.LAYER_MASK_* values are compared
    /// directly with gameObject.layer below. The counter layer is left out of the raycast while
    /// counters are hidden.
    /// </summary>
    private static int MASK_WITH_COUNTERS = 1 << Game.LAYER_MASK_MAP_TERRAIN |
        1 << Game.LAYER_MASK_PLAYER_COUNTER | 1 << Game.LAYER_MASK_MAP_COLLIDER;
    private static int MASK_WITHOUT_COUNTERS = 1 << Game.LAYER_MASK_MAP_TERRAIN | 
        1 << Game.LAYER_MASK_MAP_COLLIDER;

    public void SetInputManager(InputManager iM_) {
        iM = iM_;
        }

    /// <summary>
    /// Must run before Update. The Map argument is not stored here.
    /// </summary>
    public void SetMapAndView(Map m, MapView mV) {
        mapView = mV;
        // Seeding from the camera keeps the size check before ZoomCameraKeyboard from causing a
        // jump on the first key press.
        cameraZoom = mapView.mapCamera.orthographicSize;
        cameraMove = Vector3.zero;
        }

    public void SetGameInput(GameInput gI) {
        gameInput = gI;
        }

    private void Update() {
        // While the pointer is over UI, this frame skips all of Update: picking, keyboard panning
        // and zoom.
        if (!EventSystem.current.IsPointerOverGameObject()) {
            // Look for what is below the pointer on the map.
            RaycastHit2D mapHit = Physics2D.Raycast(mapView.mapCamera.ScreenToWorldPoint(gameInput.touchPosition[0]),
                Vector2.zero, CAMERA_MIN_ZOOM, 
                mapView.areCountersVisible ? MASK_WITH_COUNTERS : MASK_WITHOUT_COUNTERS);

            // A raycast with a zero direction returns whichever collider overlaps the pointer's
            // world point, so at most one layer branch below matches.
            if (mapHit) {
                // If we hit the map, set the cursor position and check for hexes, hex sides and hex vertices.
                Hex hex = null;
                // Terrain hit: the hex comes from the identifier's location, and the plain hex
                // cursor follows it.
                if (mapHit.transform.gameObject.layer == Game.LAYER_MASK_MAP_TERRAIN) {
                    hex = mapHit.transform.GetComponent<TerrainLinecastIdentifier>().location.hex;
                    mapView.SetHexCursorPosition(hex);
                    }

                // Show border cursor depending on what is below pointer location.
                HexSide hexSide = null;
                HexVertex hexVertex = null;
                // Collider hit: the hex is taken from the side or vertex, and the plain hex cursor
                // is hidden. If the identifier type is neither, hex stays null and no command is
                // issued below.
                if (mapHit.transform.gameObject.layer == Game.LAYER_MASK_MAP_COLLIDER) {
                    TerrainLinecastIdentifier tLI = mapHit.transform.GetComponent<TerrainLinecastIdentifier>();
                    if (tLI.type == TerrainLinecastIdentifierType.HexVertex) {
                        hexVertex = tLI.hexVertex;
                        hex = hexVertex.hex;
                        mapView.ShowHexVertexCursor(hexVertex);
                        mapView.HideHexSideCursor();
                        }
                    else if (tLI.type == TerrainLinecastIdentifierType.HexSide) {
                        hexSide = tLI.hexSide;
                        hex = hexSide.hex;
                        mapView.ShowHexSideCursor(hexSide);
                        mapView.HideHexVertexCursor();
                        }
                    mapView.HideHexCursorPosition();
                    }
                else {
                    mapView.HideHexSideCursor();
                    mapView.HideHexVertexCursor();
                    }

                // Show counter cursor if necessary.
                if (mapHit.transform.gameObject.layer == Game.LAYER_MASK_PLAYER_COUNTER) {
                    // The counter is found by ID through ww2t. Its hex is used as the command
                    // coordinates, so a counter click selects by hex and not by counter.
                    int cID = mapHit.transform.GetComponent<CounterRaycastIdentifier>().counterID;
                    Counter counter = iM.ww2t.GetCounterByID(cID);
                    hex = counter.hex;
                    mapView.ShowCounterCursor(counter);
                    mapView.HideHexCursorPosition();
                    }
                else {
                    mapView.HideCounterCursor();
                    }

                // Handle touch down on player counter.
                if (gameInput.isTouchDown[0]) {
                    // Hex coordinates go as strings. Left Shift picks the *Add command, which
                    // extends the selection instead of replacing it.
                    if (mapHit.transform.gameObject.layer == Game.LAYER_MASK_PLAYER_COUNTER && hex != null) {
                        if (Input.GetKey(KeyCode.LeftShift)) {
                            iM.ww2t.Do(WW2T.SELECT_COMMAND_INDEX, iM.ww2t.guiActor, "SelectPlayerCountersAdd", 
                                new object[ ] { hex.x.ToString( ), hex.y.ToString( ) },
                                true, true, false);
                            }
                        else {
                            iM.ww2t.Do(WW2T.SELECT_COMMAND_INDEX, iM.ww2t.guiActor, "SelectPlayerCountersNew", 
                                new object[ ] { hex.x.ToString( ), hex.y.ToString( ) },
                                true, true, false);
                            }
                        }

                    // Handle touch down on map terrain.
                    else if (mapHit.transform.gameObject.layer == Game.LAYER_MASK_MAP_TERRAIN && hex != null) {
                        if (Input.GetKey(KeyCode.LeftShift)) {
                            iM.ww2t.Do(WW2T.SELECT_COMMAND_INDEX, iM.ww2t.guiActor, "SelectHexAdd", 
                                new object[ ] { hex.x.ToString( ), hex.y.ToString( ) },
                                true, true, false);
                            }
                        else {
                            iM.ww2t.Do(WW2T.SELECT_COMMAND_INDEX, iM.ww2t.guiActor, "SelectHex", 
                                new object[ ] { hex.x.ToString( ), hex.y.ToString( ) },
                                true, true, false);
                            }
                        }

                    // Handle touch down on hex side.
                    else if (mapHit.transform.gameObject.layer == Game.LAYER_MASK_MAP_COLLIDER && hex != null) {
                        // Side and vertex commands add the direction as an integer string after x
                        // and y.
                        if (hexSide != null) {
                            if (Input.GetKey(KeyCode.LeftShift)) {
                                iM.ww2t.Do(WW2T.SELECT_COMMAND_INDEX, iM.ww2t.guiActor, "SelectHexSideAdd", 
                                    new object[ ] { hex.x.ToString( ), hex.y.ToString( ), ((int)(hexSide.direction)).ToString( ) },
                                    true, true, false);
                                }
                            else {
                                iM.ww2t.Do(WW2T.SELECT_COMMAND_INDEX, iM.ww2t.guiActor, "SelectHexSide", 
                                    new object[ ] { hex.x.ToString( ), hex.y.ToString( ), ((int)(hexSide.direction)).ToString( ) },
                                    true, true, false);
                                }
                            }

                        // Handle touch down on hex vertex.
                        else if (hexVertex != null) {
                            if (Input.GetKey(KeyCode.LeftShift)) {
                                iM.ww2t.Do(WW2T.SELECT_COMMAND_INDEX, iM.ww2t.guiActor, "SelectHexVertexAdd", 
                                    new object[ ] { hex.x.ToString( ), hex.y.ToString( ), ((int)(hexVertex.direction)).ToString( ) },
                                    true, true, false);
                                }
                            else {
                                iM.ww2t.Do(WW2T.SELECT_COMMAND_INDEX, iM.ww2t.guiActor, "SelectHexVertex", 
                                    new object[ ] { hex.x.ToString( ), hex.y.ToString( ), ((int)(hexVertex.direction)).ToString( ) },
                                    true, true, false);
                                }
                            }                        
                        }
                    }
                
                // Handle touch down on map terrain/counters.
                else if (gameInput.isTouchDown[1]) {
                    // Show Terrain Selector dialog.
                    if (mapHit.transform.gameObject.layer == Game.LAYER_MASK_MAP_TERRAIN && hex != null) {
                        // Inspect commands use Net.DONT_SEND_OVER_NETWORK, so the dialog opens
                        // only on this machine. Left Shift makes no difference for terrain.
                        iM.ww2t.Do(iM.ww2t.guiActor, "InspectHex", 
                            new object[ ] { hex.x.ToString( ), hex.y.ToString( ) },
                            false, Net.DONT_SEND_OVER_NETWORK, false);
                        }              
                
                    // Show Player Counters dialog.
                    else if (mapHit.transform.gameObject.layer == Game.LAYER_MASK_PLAYER_COUNTER && hex != null) {
                        if (Input.GetKey(KeyCode.LeftShift)) {
                            iM.ww2t.Do(iM.ww2t.guiActor, "InspectPlayerCountersAdd", 
                                new object[ ] { hex.x.ToString( ), hex.y.ToString( ) },
                                false, Net.DONT_SEND_OVER_NETWORK, false);
                            }
                        else {
                            iM.ww2t.Do(iM.ww2t.guiActor, "InspectPlayerCountersNew", 
                                new object[ ] { hex.x.ToString( ), hex.y.ToString( ) },
                                false, Net.DONT_SEND_OVER_NETWORK, false);
                            }   
                        }
                    }
                }

            // Perform keyboard scrolling.
            if (Input.GetKeyDown(KeyCode.A)) {
                // Only the first matching key event in this else-if chain is handled each frame.
                // If A and W go down in the same frame, only A registers, and any held zoom key is
                // ignored that frame.
                cameraMove = new Vector3(-SCROLL_SPEED * cameraZoom, cameraMove.y, cameraMove.z);
                }
            else if (Input.GetKeyDown(KeyCode.D)) {
                cameraMove = new Vector3(SCROLL_SPEED * cameraZoom, cameraMove.y, cameraMove.z);
                }
            else if (Input.GetKeyDown(KeyCode.W)) {
                cameraMove = new Vector3(cameraMove.x, SCROLL_SPEED * cameraZoom, cameraMove.z);
                }
            else if (Input.GetKeyDown(KeyCode.S)) {
                cameraMove = new Vector3(cameraMove.x, -SCROLL_SPEED * cameraZoom, cameraMove.z);
                }
            else if (Input.GetKey(KeyCode.Y) || Input.GetKey(KeyCode.Z)) {
                // GetKey repeats while the key is held. Each frame moves the size by 2, for
                // example 100 to 98 and on down to the floor of 50. Y and Z both zoom in.
                cameraZoom = Mathf.Clamp(cameraZoom - ZOOM_SPEED, CAMERA_MAX_ZOOM, CAMERA_MIN_ZOOM);
                }
            else if (Input.GetKey(KeyCode.X)) {
                cameraZoom = Mathf.Clamp(cameraZoom + ZOOM_SPEED, CAMERA_MAX_ZOOM, CAMERA_MIN_ZOOM);
                }
            else if (Input.GetKeyUp(KeyCode.A)) {
                // The axis is zeroed only if it is still negative, which keeps a D-driven move
                // alive.
                if (cameraMove.x < 0) {
                    cameraMove.x = 0;
                    }
                }
            else if (Input.GetKeyUp(KeyCode.D)) {
                if (cameraMove.x > 0) {
                    cameraMove.x = 0;
                    }
                }
            else if (Input.GetKeyUp(KeyCode.W)) {
                if (cameraMove.y > 0) {
                    cameraMove.y = 0;
                    }
                }
            else if (Input.GetKeyUp(KeyCode.S)) {
                if (cameraMove.y < 0) {
                    cameraMove.y = 0;
                    }
                }

            // anyKey is also true while a mouse button is held, which is why the touch-1 drag
            // check sits inside this block. Any such input also deactivates the console.
            if (Input.anyKey) {
                iM.consoleInput.Deactivate();
                // Key panning takes priority over dragging, and either one turns off opponent
                // watching first.
                if (cameraMove != Vector3.zero) {
                    // Stop following the opponent and move the camera.
                    mapView.WatchOpponentOff("Watch opponent [F]");
                    mapView.MoveCamera(cameraMove);
                    }
                
                // Perform mouse drag if possible.
                else if (gameInput.wasTouchDown[1]) {
                    mapView.WatchOpponentOff("Watch opponent [F]");
                    Vector2 offset = gameInput.touchPositionDelta[1];
                    // The pixel delta becomes a world delta by subtracting the world point of
                    // screen (0,0), which removes the camera position. The camera moves the
                    // opposite way so the map follows the pointer.
                    Vector2 mapCameraDistance = (Vector2) mapView.mapCamera.ScreenToWorldPoint(offset) -
                        (Vector2) mapView.mapCamera.ScreenToWorldPoint(Vector2.zero);
                    mapView.MoveCamera(-mapCameraDistance);
                    }

                // Perform keyboard zoom.
                if (cameraZoom != mapView.mapCamera.orthographicSize) {
                    // Called only when the target differs from the live size, so the camera is not
                    // updated on frames with no zoom change.
                    mapView.ZoomCameraKeyboard(cameraZoom);
                    }
                }

            // Perform mousewheel scroll zoom.
            else {
                // Perform mousewheel-based zoom.
                if (Input.mouseScrollDelta != Vector2.zero) {
                    // Each wheel tick moves the size by 4 in the direction of the wheel's y sign,
                    // regardless of its magnitude. From 100, a positive scroll gives 104 (out) and
                    // a negative one gives 96 (in), within [50, 500].
                    cameraZoom = Mathf.Clamp(cameraZoom + ZOOM_SPEED_MOUSE * Mathf.Sign(Input.mouseScrollDelta.y), 
                        CAMERA_MAX_ZOOM, CAMERA_MIN_ZOOM);
                    mapView.ZoomCameraMouseWheel(cameraZoom);
                    }
                // With no key held, the offset is cleared so panning can never continue after
                // release, even if a GetKeyUp was missed because of the else-if chain.
                cameraMove = Vector3.zero;
                }
            }
        }

    /// <summary>
    /// Required by InputInterface. Hover feedback here comes from the raycast in Update, so these
    /// do nothing.
    /// </summary>
    public void OnPointerEnter(string item) {
    }

    public void OnPointerExit(string item) {
        }
    }
