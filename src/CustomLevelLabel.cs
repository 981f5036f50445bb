/*
 * A clickable label: Init writes a string to its child Text, and Clicked passes that Text to
 * OnObjectSelected's subscriber.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class CustomLevelLabel : MonoBehaviour
{
    public System.Action<Text> OnObjectSelected;

    public void Init(string str)
    {
        GetComponentInChildren<Text>().text = str;
    }

    public void Clicked()
    {
        OnObjectSelected.Invoke(this.GetComponentInChildren<Text>());
    }
}
