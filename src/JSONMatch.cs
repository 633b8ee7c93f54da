/// <summary>
/// Plain data holder whose public fields, including dates and save markers kept as strings, have no
/// logic attached.
/// </summary>
public class JSONMatch {
    public int id;
    public string scenario;
    public int status;
    public string dateCreated;
    public int isRated;
    public string guestUserName;
    public string hostUserName;
    public string lastAutoSave;
    public string lastSave;
	public JSONMatch() {}
}
