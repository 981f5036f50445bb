/*
 * Shows a given string in an assigned UI Text label through Init.
 */
using UnityEngine;
using UnityEngine.UI;

public class CategoryLabel : MonoBehaviour
{

    [SerializeField]
    private Text label;

    public void Init(string str)
    {
        label.text = str;
    }


}
