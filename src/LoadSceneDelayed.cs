/*
 * Starts loading the scene at buildIndex as soon as Start runs, but holds back its activation.
 * Once delay seconds have passed it lets the scene switch in. The switch happens at the later of
 * the delay running out and the load finishing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads a scene a delay after Start is called
/// </summary>
public class LoadSceneDelayed : MonoBehaviour
{
    [SerializeField]
    private float delay = 4f;

    [SerializeField]
    private int buildIndex;

    private AsyncOperation loadScene;

    void Start()
    {
        StartCoroutine(LoadNextScene());
    }

    private IEnumerator LoadNextScene()
    {
        loadScene = SceneManager.LoadSceneAsync(buildIndex);
        // With activation held, Unity loads the scene in the background but does not switch to it
        // until the flag is set back to true.
        loadScene.allowSceneActivation = false;

        yield return new WaitForSeconds(delay);

        loadScene.allowSceneActivation = true;
    }
}
