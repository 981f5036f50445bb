/*
 * MonoBehaviour that only holds the accessory category enum.
 */
using UnityEngine;

namespace Tanknarok.Customization
{
    public class AccessoryUtils : MonoBehaviour
    {
        public enum Type { HAT, DEATH_PARTICLE, DRIVING_DUST }    
    }
}
