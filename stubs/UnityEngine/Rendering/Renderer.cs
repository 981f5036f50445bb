// Stand-in for UnityEngine renderers: they keep materials (the first read of material/materials makes the renderer's own copies, as Unity does), property blocks, colours and line points; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private Material[] shared = new Material[1];
        private bool ownCopies;
        private readonly MaterialPropertyBlock properties = new MaterialPropertyBlock();

        [field: SerializeField]
        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return shared[0]; }
            set
            {
                shared = new[] { value };
                ownCopies = false;
            }
        }

        public Material material
        {
            get
            {
                MakeOwnCopies();
                return shared[0];
            }
            set
            {
                shared = new[] { value };
                ownCopies = true;
            }
        }

        public Material[] materials
        {
            get
            {
                MakeOwnCopies();
                return (Material[])shared.Clone();
            }
        }

        /// <summary>
        /// This stub's blocks keep only floats, so a block read back carries just the floats set
        /// earlier, unlike Unity, whose blocks also carry colours, vectors and textures.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.CopyFrom(this.properties);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            this.properties.CopyFrom(properties);
        }

        private void MakeOwnCopies()
        {
            if (ownCopies)
            {
                return;
            }
            for (int i = 0; i < shared.Length; i++)
            {
                if (shared[i] != null)
                {
                    shared[i] = new Material(shared[i]);
                }
            }
            ownCopies = true;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        [field: SerializeField]
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] positions = new Vector3[2];

        [field: SerializeField]
        public Color startColor { get; set; } = Color.white;

        [field: SerializeField]
        public Color endColor { get; set; } = Color.white;

        [field: SerializeField]
        public float widthMultiplier { get; set; } = 1f;

        public int positionCount
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, value); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return positions[index];
        }

        public void SetPositions(Vector3[] positions)
        {
            System.Array.Copy(positions, this.positions, Mathf.Min(positions.Length, this.positions.Length));
        }
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            floats.Clear();
            foreach (KeyValuePair<string, float> pair in other.floats)
            {
                floats[pair.Key] = pair.Value;
            }
        }
    }

    public class Projector : Behaviour
    {
        [field: SerializeField]
        public Material material { get; set; }
    }

    public class TextMesh : Component
    {
        [field: SerializeField]
        public string text { get; set; } = "";
    }
}
