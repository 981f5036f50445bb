/// <summary>
/// Pairs a Bolt connection with a ready flag, which defaults to not ready.
/// </summary>
public class WaitingPlayer
{
    public BoltConnection connection;
    public bool ready;

    public WaitingPlayer(BoltConnection connection, bool ready = false)
    {
        this.connection = connection;
        this.ready = ready;
    }
}
