/*
 * Shows console log lines as Text prefabs placed inside a scroll content area, colored by log
 * type, and keeps only the newest lines.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConsoleViewNew : AbstractView {
    static int MAX_LOGLINES = 100;
    /// <summary>
    /// Indexed directly by logType, so logType must be 0 to 3; any other value throws
    /// IndexOutOfRangeException.
    /// </summary>
    static Color[] colors = new Color[]{ Color.blue, Color.black, Color.red, Color.magenta };
	public GameObject consoloViewLoglinePrefab;

    private InputManager inputManager;
    private RectTransform scrollRect;
    private Scrollbar scrollbar;
    private List<Text> loglines;

    private void Awake() {
        scrollRect = GameObject.Find("Scroll Rect Console Log Content").GetComponent<RectTransform>();
        scrollbar = GameObject.Find("Scrollbar Console Log").GetComponent<Scrollbar>();
        loglines = new List<Text>();
        }

    private void OnGUI() {
        }

    public void SetConsoleInput(ConsoleInputNew cI) {
        }

    public override void Log(string output, int logType) {
        Text logline = Instantiate(consoloViewLoglinePrefab).GetComponent<Text>();
        logline.text = output;
        logline.color = colors[logType];
        // Info lines are italic as well as colored, and the one-argument Log always uses this
        // type.
        if (logType == Game.LOG_TYPE_INFO) {
            logline.fontStyle = FontStyle.Italic;
            }
        logline.GetComponent<RectTransform>().SetParent(scrollRect, false);
        loglines.Add(logline);
        // Caps the list at MAX_LOGLINES: adding the 101st line destroys and removes the oldest
        // one, so the count stays at 100.
        if (loglines.Count > MAX_LOGLINES) {
            Destroy(loglines[0].gameObject);
            loglines.RemoveAt(0);
            }
        scrollbar.value = 0f;
        }
    
    public override void Log(string output) {
        Log(output, Game.LOG_TYPE_INFO);
        }
    } 
