using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Waits for player 0's general action, then loads the configured scene.
/// </summary>
public class IntroScreen : MonoBehaviour
{
    [SerializeField]
    private string nextScene = "";

    private Player rewiredPlayer;

    // Start is called before the first frame update
    void Start()
    {
        rewiredPlayer = ReInput.players.GetPlayer(0);
    }

    // Update is called once per frame
    void Update()
    {
        if(rewiredPlayer.GetButtonDown(RewiredInputStrings.generalAction))
        {
            // An empty nextScene name makes the load fail.
            SceneManager.LoadScene(nextScene);
        }
    }
}
