// Stand-in for Bolt: a connection to another machine; none is ever made here, so only its shape is used.
using Bolt;
using UdpKit;

public class BoltConnection
{
    public float PingNetwork { get; }
    public int RemoteFrame { get; }
    public float BitsPerSecondIn { get; }
    public uint ConnectionId { get; }
    public IProtocolToken ConnectToken { get; }
    public IProtocolToken DisconnectToken { get; private set; }
    public UdpConnectionDisconnectReason DisconnectReason { get; private set; }
    public object UserData { get; set; }

    public void Disconnect()
    {
    }

    public void Disconnect(IProtocolToken token, UdpConnectionDisconnectReason reason)
    {
        DisconnectToken = token;
        DisconnectReason = reason;
    }
}
