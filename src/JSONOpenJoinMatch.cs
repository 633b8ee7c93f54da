/// <summary>
/// Plain data holder whose fields, including the id, are all strings.
/// </summary>
public class JSONOpenJoinMatch {

	public string roomID;
    public string id;
    public string scenario;
    public string lastSave;
    public string lastAutoSave;
    public string hostRole;

	public JSONOpenJoinMatch() {}
}
