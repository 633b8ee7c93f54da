/// <summary>
/// Plain pair of a result string and an untyped payload object.
/// </summary>
public class JSONResult {
    public string result;
    public object payload;
    public JSONResult() {}
}
