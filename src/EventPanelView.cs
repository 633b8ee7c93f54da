/*
 * Shows game events as detail cards in the event panel. Each card has dismiss and show buttons,
 * one row of colored column texts per line, and one log entry per line. Cards are stored in a
 * sorted dictionary under an increasing key. The buttons report that key back to EventPanelInput,
 * which can then remove the card or center the camera on the event's locations.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EventPanelView : AbstractView {
    public GameObject eventDetailPrefab;
    public GameObject eventDetailLinePrefab;
    public GameObject eventDetailColumnPrefab;

    private Transform eventPanelContent;
    private EventPanelInput eventPanelInput;
    private GameObject headlineImage;
    private InputManager inputManager;
    private SortedDictionary<int, ViewEvent> viewEvents;
    /// <summary>
    /// Next key for viewEvents. It only grows, and ResetEvents does not set it back, so keys are
    /// never reused.
    /// </summary>
    private int last;
    /// <summary>
    /// Frame in which the event sound last played, so several events shown in one frame play it
    /// only once.
    /// </summary>
    private int frameOfLastEventSound;

    private void Awake() {
        string elementName = "/Canvas/Layout/Center/Center/Event Panel";
        eventPanelContent = GameObject.Find(elementName + "/Event Content").transform;
        headlineImage = GameObject.Find(elementName + "/Event Headline Image");
        HideEventPanel();
        viewEvents = new SortedDictionary<int, ViewEvent>();
        last = 0;
        frameOfLastEventSound = 0;
        }

    public void SetEventPanelInput(EventPanelInput eventPanelInput_) {
        eventPanelInput = eventPanelInput_;
        }
    
    public void ShowEventColored(ViewEvent vE, Color color) {
        ShowEvent(vE, color);
        }

    public void ShowEvent(ViewEvent vE) {
        ShowEvent(vE, Color.white);
        }

    private void ShowEvent(ViewEvent vE, Color color) {
        vE.eventTransform = Instantiate(eventDetailPrefab).transform;
        vE.eventTransform.GetComponent<Image>().color = color;
        Button button = vE.eventTransform.FindChild("Event Detail Dismiss").gameObject.GetComponent<Button>();
        // Both listeners capture the key this card receives below, before last is incremented.
        int ix = last;
        button.onClick.AddListener(() => eventPanelInput.Dismissed(ix));
        button = vE.eventTransform.FindChild("Event Detail Show").gameObject.GetComponent<Button>();
        ix = last;
        button.onClick.AddListener(() => eventPanelInput.Showed(ix));
        
        foreach (List<DisplayEventValue> entry in vE.entries) {
            GameObject go = Instantiate(eventDetailLinePrefab);
            string text = string.Empty;
            foreach (DisplayEventValue dEV in entry) {
                GameObject go1 = Instantiate(eventDetailColumnPrefab);
                Text t = go1.GetComponent<Text>();
                t.text = dEV.value;
                // Builds the log text from each column value followed by a space, e.g. "Rifle" and
                // "hit" give "Rifle hit ". A line with no columns logs nothing.
                text += dEV.value + " ";
                t.color = dEV.color;
                go1.transform.SetParent(go.transform, false);
                }
            go.transform.SetParent(vE.eventTransform, false);
            if (text != string.Empty) {
                vM.Log(text);
                }
            }
        vE.eventTransform.SetParent(eventPanelContent, false);
        viewEvents.Add(last, vE);
        last++;
        if (Time.frameCount > frameOfLastEventSound) {
            vM.game.PlaySound(1);
            frameOfLastEventSound = Time.frameCount;
            }
        }
    
    public void ResetEvents() {
        foreach (KeyValuePair<int, ViewEvent> kvp in viewEvents) {
            Destroy(kvp.Value.eventTransform.gameObject);
            }
        viewEvents.Clear();
        }
    
    public void RemoveEvent(int ix) {
        // An ix that is not in viewEvents throws KeyNotFoundException.
        Destroy(viewEvents[ix].eventTransform.gameObject);
        viewEvents.Remove(ix);
        }

    /// <summary>
    /// The sorted order puts the smallest key first, so this removes the earliest card still shown;
    /// on an empty panel it does nothing.
    /// </summary>
    public void RemoveTopMostEvent() {
        SortedDictionary<int, ViewEvent>.Enumerator e0 = viewEvents.GetEnumerator();
        if (e0.MoveNext()) {
            Destroy(e0.Current.Value.eventTransform.gameObject);
            viewEvents.Remove(e0.Current.Key);
            }
        }

    public void LocateEvent(int ix) {
        // Starts the box at extreme values so the first location sets all four edges. Example:
        // centers (2, 4) and (6, 8) give the box (2, 4)-(6, 8), and its midpoint (4, 6) is scaled
        // by Map.SCALE for the camera. With no locations, the midpoint of the two extremes is (0,
        // 0).
        Vector2 xy0 = new Vector2(1e+07f, 1e+07f);
        Vector2 xy1 = new Vector2(-1e+07f, -1e+07f);
        foreach (Location l in viewEvents[ix].locations) {
            if (l.hex.xCenter < xy0.x) {
                xy0.x = l.hex.xCenter;
                }
            if (l.hex.xCenter > xy1.x) {
                xy1.x = l.hex.xCenter;
                }
            if (l.hex.yCenter < xy0.y) {
                xy0.y = l.hex.yCenter;
                }
            if (l.hex.yCenter > xy1.y) {
                xy1.y = l.hex.yCenter;
                }
            }
        vM.Display("MoveCameraTo", new object[]{Vector2.Lerp(xy0 * Map.SCALE, xy1 * Map.SCALE, .5f)} );
        }

    public void ShowEventPanel() {
        headlineImage.SetActive(true);
        }

    public void HideEventPanel() {
        headlineImage.SetActive(false);
        }

    public override void Log(string output) {
        }

    public override void Log(string output, int logType) {
        }
    }
