// Key of FireGroup.locationsToLOS: the line of sight from one location to another.
public class LocKeyPair
{
    public Location from;
    public Location to;

    public LocKeyPair(Location from_, Location to_)
    {
        from = from_;
        to = to_;
    }

    public override bool Equals(object obj)
    {
        LocKeyPair other = obj as LocKeyPair;
        return other != null && other.from == from && other.to == to;
    }

    public override int GetHashCode()
    {
        return from.id * 397 ^ to.id;
    }
}
