using UnityEngine;
using System.Collections.Generic;

// The counters of one owner in one hex as MapView draws them: one sprite per counter, stacked
// in sorting order with a small offset, with the selection and rout/broken markers behind them.
// Changes only mark the stack dirty; MapView calls Show() for dirty stacks in LateUpdate.
public class MapViewStack {
    public bool isDirty;

    private static float STACK_OFFSET = 0.03f;
    private static float MARKER_SCALE = 0.9f;

    private MapView mapView;
    private ViewManager vM;
    private string owner;
    private List<Counter> counters;
    private List<GameObject> sprites;

    public MapViewStack(MapView mapView_, ViewManager vM_, string owner_) {
        mapView = mapView_;
        vM = vM_;
        owner = owner_;
        counters = new List<Counter>();
        sprites = new List<GameObject>();
        isDirty = false;
    }

    public void AddCounter(Counter c) {
        if (!counters.Contains(c)) {
            counters.Add(c);
        }
        isDirty = true;
    }

    public void RemoveCounter(Counter c) {
        counters.Remove(c);
        isDirty = true;
    }

    public bool ContainsCounter(Counter c) {
        return counters.Contains(c);
    }

    // The selection itself is kept on the counter (isSelectedByAttacker/-Defender); redraw.
    public void SelectCounter(PlayerCounter pC, string actor) {
        isDirty = true;
    }

    public void DeselectCounter(PlayerCounter pC, string actor) {
        isDirty = true;
    }

    public void Show() {
        foreach (GameObject go in sprites) {
            Object.Destroy(go);
        }
        sprites.Clear();

        int layer = owner == WW2T.ACTOR_ENGINE ? Game.LAYER_MASK_MAP_COUNTER : Game.LAYER_MASK_PLAYER_COUNTER;
        counters.Sort((a, b) => a.GetSorting().CompareTo(b.GetSorting()));
        for (int i = 0; i < counters.Count; i++) {
            Counter c = counters[i];
            Vector2 positionInHex = c.GetPositionInHex() * Map.SCALE;
            Vector3 pos = new Vector3(positionInHex.x + i * STACK_OFFSET * Map.SCALE, positionInHex.y + i * STACK_OFFSET * Map.SCALE, MapView.MAPVIEW_Z_POS_COUNTERS);
            float scale = c.Is(typeof(Sniper)) ? MapView.SNIPER_SCALE : 1f;

            int numberOfFlags = 0;
            GameObject counterSprite = vM.spriteManager.CreateCounterSprite(layer, Game.SORTING_LAYER_DEFAULT, c, pos,
                vM.game.spriteMaterials[0], vM.game.spriteMaterials[3], true, ref numberOfFlags);
            counterSprite.layer = layer;
            counterSprite.transform.localScale *= MapView.INFANTRY_SCALE * scale;
            counterSprite.transform.parent = mapView.transform;
            sprites.Add(counterSprite);

            if (c.Is(typeof(PlayerCounter))) {
                PlayerCounter pC = (PlayerCounter)c;
                bool guiIsDefender = vM.game.ww2t.guiActor == vM.game.ww2t.scenario.defender;
                bool isSelectedByMe = guiIsDefender ? pC.isSelectedByDefender : pC.isSelectedByAttacker;
                bool isSelectedByOther = guiIsDefender ? pC.isSelectedByAttacker : pC.isSelectedByDefender;
                if (isSelectedByMe) {
                    AddMarker(mapView.counterSelectionTemplate, pos, scale, Color.white);
                } else if (isSelectedByOther) {
                    AddMarker(mapView.counterSelectionTemplate, pos, scale, Color.grey);
                }
            }
            if (c.Is(typeof(Unit))) {
                Unit u = (Unit)c;
                if (u.mustRout) {
                    AddMarker(mapView.unitsMustDoTemplate, pos, scale * MARKER_SCALE, Color.white);
                } else if (u.canRout) {
                    AddMarker(mapView.unitsCanDoTemplate, pos, scale * MARKER_SCALE, Color.white);
                } else if (u.isBroken) {
                    AddMarker(mapView.unitsBrokenTemplate, pos, scale * MARKER_SCALE, Color.white);
                }
            }
        }
        isDirty = false;
    }

    // A copy of one of MapView's marker templates, sized like the counter selection marker.
    private void AddMarker(Transform template, Vector3 pos, float scale, Color color) {
        Transform marker = Object.Instantiate(template.gameObject).transform;
        marker.GetComponent<Renderer>().enabled = true;
        marker.GetComponent<SpriteRenderer>().color = color;
        marker.parent = mapView.transform;
        marker.localScale = mapView.counterSelectionTemplate.localScale * scale;
        marker.position = pos;
        sprites.Add(marker.gameObject);
    }
}
