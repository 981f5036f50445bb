/*
 * Fetches a version string over HTTP once when the component starts and records, in a static flag,
 * whether it matches this build's integer version. The flag starts true, so the game counts as up
 * to date before the reply arrives and also when the request fails.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;

public class Network_VersionCheck : MonoBehaviour {

    private readonly int gameversion = 1;
    private readonly string getGameVersionURL = "http://......./tanknarok_GetVersion.php";

    /// <summary>
    /// Static, so other code can read the result without a reference to this component.
    /// </summary>
    public static bool versionUpToDate = true;
    private static string currentVersion = "1.0";
    public static string CurrentVersion {
        get { return currentVersion; }
    }

	void Start () {
		StartCoroutine(GetGameVersion());
    }

    IEnumerator GetGameVersion() {

        UnityWebRequest www = UnityWebRequest.Get(getGameVersionURL);

        yield return www.SendWebRequest();

        // On a network or HTTP error the flag is left as it was, and the error is only logged.
        if (www.isNetworkError || www.isHttpError) {
            
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NETWORK_OTHER))
            {
                Debug.LogError(www.error);
            }
            
        }
        else {
            
            versionUpToDate = VersionUpToDate(www.downloadHandler.text);
        }
    }

    bool VersionUpToDate(string version) {

        // This is an exact string match with no trimming or parsing. With gameversion 1, a reply
        // of "1" matches, but "1\n" or "1.0" does not.
        return version == gameversion.ToString();
    }
}
