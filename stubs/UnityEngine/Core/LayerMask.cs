// Stand-in for UnityEngine: LayerMask over a fixed table of the layer names the scripts use.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        /// <summary>
        /// Layer indices and names come from this fixed table, not from the project's layer
        /// settings as in Unity.
        /// </summary>
        private static readonly string[] layers =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Player", "Actor", "Projectile", "AreaOfEffect", "Blocker", "Ground", "InteractableCollider", "HazardLayer",
            "InvisibleForCamera", "MouseRayCollider", "ScorchMarkCollider"
        };

        [SerializeField]
        private int m_Mask;

        public int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(layers, layerName);

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
    }
}
