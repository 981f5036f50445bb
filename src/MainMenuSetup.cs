/*
 * Switches which menu entries are active each time the menu is enabled: local-only entries when
 * Bolt runs in single-player mode, online-only entries otherwise.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuSetup : MonoBehaviour
{
    [SerializeField]
    List<Selectable> onlineOnly = new List<Selectable>();

    [SerializeField]
    List<Selectable> localOnly = new List<Selectable>();

    List<Selectable> children = new List<Selectable>();

    void Start()
    {
        foreach(Transform t in transform)
        {
            children.Add(t.gameObject.GetComponent<Selectable>());
        }
    }

    void OnEnable()
    {
        // The else branch also covers Bolt not running at all, which shows the online-only set.
        if(InitBolt.Running && BoltNetwork.IsSinglePlayer)
        {
            ToggleOnlineOnly(false);
            ToggleLocalOnly(true);
        }
        else
        {
            ToggleOnlineOnly(true);
            ToggleLocalOnly(false);
        }
    }

    void ToggleOnlineOnly(bool value)
    {
        foreach(Selectable selectable in onlineOnly)
        {
            // Deactivating the whole GameObject removes the entry from the menu, not just its
            // interactivity.
            selectable.gameObject.SetActive(value);
        }
    }

    void ToggleLocalOnly(bool value)
    {
        foreach(Selectable selectable in localOnly)
        {
            selectable.gameObject.SetActive(value);
        }
    }
}
