// Stand-in for UnityEngine textures, sprites and meshes: they keep their size and vertices; Graphics draws and blits nothing.
namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }

    public class Texture : Object
    {
        public int width { get; set; }

        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// The bytes are dropped and the texture keeps only its size, unlike Unity, which loads
        /// them as pixel data.
        /// </summary>
        public void LoadRawTextureData(byte[] data)
        {
        }

        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.format = format;
        }

        public RenderTextureFormat format { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }

    public class CustomRenderTexture : RenderTexture
    {
        public CustomRenderTexture(int width, int height, RenderTextureFormat format) : base(width, height, 0, format)
        {
        }
    }

    public class Sprite : Object
    {
        /// <summary>
        /// The sprite keeps neither texture nor rect here, unlike Unity's.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite();
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];

        public int vertexCount
        {
            get { return vertices.Length; }
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            System.Collections.Generic.List<Vector3> all = new System.Collections.Generic.List<Vector3>();
            foreach (CombineInstance instance in combine)
            {
                foreach (Vector3 vertex in instance.mesh.vertices)
                {
                    all.Add(useMatrices ? Transformed(instance.transform, vertex) : vertex);
                }
            }
            vertices = all.ToArray();
        }

        private static Vector3 Transformed(Matrix4x4 m, Vector3 v)
        {
            return new Vector3(
                m[0, 0] * v.x + m[0, 1] * v.y + m[0, 2] * v.z + m[0, 3],
                m[1, 0] * v.x + m[1, 1] * v.y + m[1, 2] * v.z + m[1, 3],
                m[2, 0] * v.x + m[2, 1] * v.y + m[2, 2] * v.z + m[2, 3]);
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }

        public Matrix4x4 transform { get; set; }
    }

    public class MeshFilter : Component
    {
        [field: SerializeField]
        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            // Returns the shared mesh itself, unlike Unity, where reading mesh gives the filter
            // its own copy.
            get { return sharedMesh; }
            set { sharedMesh = value; }
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer)
        {
        }
    }
}
