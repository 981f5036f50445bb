using Bolt;
using UnityEngine;


/// <summary>
/// This needs to be attached both on the client and server otherwise initialization wont work.
/// </summary>
[BoltGlobalBehaviour(BoltNetworkModes.Client)]
public class ClientCallbacksMain : GlobalEventListener
{
}
