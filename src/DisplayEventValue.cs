/*
 * Pairs a text value with the color EventPanelView draws it in.
 */
using UnityEngine;

public class DisplayEventValue {
    public string value;
    public Color color;

    public DisplayEventValue(string value_, Color color_) {
        value = value_;
        color = color_;
        }
    }
