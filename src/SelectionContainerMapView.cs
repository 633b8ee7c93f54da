using UnityEngine;
using System.Collections.Generic;

// What MapView draws for one side's selection: the selection sprite of each selected hex
// (the parent of its side and vertex colliders), hex side and hex vertex.
public class SelectionContainerMapView {
    public Dictionary<Hex, Transform> hexes;
    public Dictionary<HexSide, Transform> hexSides;
    public Dictionary<HexVertex, Transform> hexVertices;

    public SelectionContainerMapView() {
        hexes = new Dictionary<Hex, Transform>();
        hexSides = new Dictionary<HexSide, Transform>();
        hexVertices = new Dictionary<HexVertex, Transform>();
    }
}
