/// <summary>
/// Holds one matchmaking request: player id, mode, buy-in, optional ticket and match id.
/// LalaoManager serializes its public fields to JSON.
/// </summary>
public class Match
{

    public string uid;
    public string vs;
    public int buyin;
    public bool isTicket;
    public string ticketId;
    public string mid;

    public Match()
    {
    }

    public Match(string uid, string vs, int buyin)
    {
        this.uid = uid;
        this.vs = vs;
        this.buyin = buyin;
        isTicket = false;
        ticketId = string.Empty;
    }

    public void SetTicket(bool t, string id)
    {
        isTicket = t;
        ticketId = id;
    }

}
