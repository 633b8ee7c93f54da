/// <summary>
/// Plain data holder with public fields and an empty constructor; it has no behavior.
/// </summary>
public class JSONApplication {
	public int id;
	public int match;
	public int status;
	public string dateCreated;	
	public int userID;
	public string userName;
	public string scenarioName;
	public JSONApplication() {}
}
