/*
 * When enabled while Bolt is running, shows the session privacy toggle for a server or client and
 * hides it in single player. If Bolt is not running, the toggle keeps whatever state it had.
 */
using UnityEngine;

public class OnlineLobbyFunctionality : MonoBehaviour
{
    [SerializeField]
    private GameObject sessionPrivacyToggle;

    public void OnEnable()
    {
        CheckForSessionPrivacyToggle();
    }

    private void CheckForSessionPrivacyToggle()
    {
        // This returns early because the mode checks below only mean anything once Bolt is
        // running.
        if (!BoltNetwork.IsRunning)
        {
            return;
        }

        if (BoltNetwork.IsSinglePlayer)
        {
            sessionPrivacyToggle.SetActive(false);
        }
        else if(BoltNetwork.IsServer)
        {
            sessionPrivacyToggle.SetActive(true);
        }
        else if(BoltNetwork.IsClient)
        {
            // If none of the three modes matches, the toggle is left unchanged.
            sessionPrivacyToggle.SetActive(true);
        }
    }
}
