/*
 * Destroys its own GameObject at start when running as a Bolt client. It stays on the server, or
 * when Bolt is not running.
 */
using UnityEngine;

public class ServerOnly : MonoBehaviour
{
    void Start()
    {
        if (BoltNetwork.IsRunning && BoltNetwork.IsClient)
        {
            Destroy(gameObject);
        }
    }
}
