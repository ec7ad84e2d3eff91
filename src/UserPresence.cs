/// <summary>
/// Holds a uid and a status in public fields, set together by the two-argument constructor.
/// </summary>
public class UserPresence
{

    public string uid;
    public string status;

    public UserPresence()
    {
    }

    public UserPresence(string uid, string status)
    {
        this.uid = uid;
        this.status = status;
    }

}
