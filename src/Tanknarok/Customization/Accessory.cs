/*
 * Base component for a tank accessory: display name, category, and an Initialize that does
 * nothing.
 */
using UnityEngine;

namespace Tanknarok.Customization
{
    public class Accessory : MonoBehaviour
    {
        [Header("Display name")]
        public string displayName = "Accessory Name";
        public AccessoryUtils.Type accessoryType;
        public virtual void Initialize(TankPropertiesContent tank) {}
    }
}
