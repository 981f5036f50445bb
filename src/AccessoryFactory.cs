/*
 * Holds a string-keyed accessory lookup and an asset bundle field; its Start and Update do
 * nothing, so nothing here fills the lookup.
 */
using System.Collections.Generic;
using Tanknarok.Customization;
using UnityEngine;

public class AccessoryFactory : MonoBehaviour
{
    public Dictionary<string, Accessory> allAccessories = new Dictionary<string, Accessory>();
    private AssetBundle accessoryBundle;

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
