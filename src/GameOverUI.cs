/*
 * Shows a winner message, then reloads the current scene after six seconds. The text names the
 * opposite player to the one passed in: PLAYER2 shows player 1 as the winner, and any other value
 * shows player 2.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameOverUI : MonoBehaviour
{
    public Animator anim;

    void Start()
    {
        anim = this.gameObject.GetComponent<Animator>();
        // animationstate 0 is set at Start and ShowWinText switches it to 1.
        anim.SetInteger("animationstate", 0);
    }
    public void ShowWinText(Players player)
    {
        if(player == Players.PLAYER2)
        {
            this.gameObject.GetComponent<Text>().text = "Player 1 WON!";
        }
        else
        {
            this.gameObject.GetComponent<Text>().text = "Player 2 WON!";
        }
        anim.SetInteger("animationstate", 1);
        StartCoroutine(ResetScene());
    }
    IEnumerator ResetScene()
    {
        yield return new WaitForSeconds(6.0f);
        // Reloading by build index restarts the active scene from scratch.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
