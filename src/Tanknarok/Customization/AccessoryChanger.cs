/*
 * Keeps at most one accessory under this transform: SetAccessory destroys the previous instance,
 * then instantiates the new prefab as a child.
 */
using UnityEngine;

namespace Tanknarok.Customization
{
    public class AccessoryChanger : MonoBehaviour
    {
        private GameObject currentAccessory;

        public void SetAccessory(GameObject accessory)
        {
            if (currentAccessory != null)
            {
                Destroy(currentAccessory);
            }
            currentAccessory = Instantiate(accessory, transform);
        }
    }
}
