/*
 * Accessory whose Initialize, when usePlayerMaterial is set in the inspector, gives the
 * MeshRenderer on the same object the tank's player material.
 */
using UnityEngine;

namespace Tanknarok.Customization
{
    public class Accessory_Mesh : Accessory
    {
        [SerializeField]
        private bool usePlayerMaterial;
        private MeshRenderer meshRenderer;

        public override void Initialize(TankPropertiesContent tank)
        {
            if(usePlayerMaterial)
            {
                meshRenderer = GetComponent<MeshRenderer>();
                meshRenderer.material = tank.PlayerMaterial;
            }
        }
    }
}
