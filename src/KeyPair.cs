// A pair of ints (row/col of a UI cell, or two ids). Compared by value, so a new KeyPair
// finds an equal one in a list or as a dictionary key. Serialized in maps and scenarios.
public class KeyPair {
    public int x;
    public int y;

    public KeyPair() {
    }

    public KeyPair(int x_, int y_) {
        x = x_;
        y = y_;
    }

    public override bool Equals(object obj) {
        KeyPair other = obj as KeyPair;
        return other != null && other.x == x && other.y == y;
    }

    public override int GetHashCode() {
        return (x * 397) ^ y;
    }
}
