// Stand-in for UnityEngine Gizmos, immediate-mode GUI, ColorUtility and engine exceptions: gizmos and GUI draw nothing, the copy buffer keeps its text.
namespace UnityEngine
{
    public static class Gizmos
    {
        static Gizmos()
        {
            EngineLoop.Resetting += () => color = Color.white;
        }

        public static Color color { get; set; } = Color.white;

        /// <summary>
        /// Gizmo calls draw nothing here, unlike Unity, which draws them in the editor's scene
        /// view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    public enum TextAnchor
    {
        MiddleLeft = 3
    }

    public class GUIStyle
    {
        public GUIStyle(string styleName)
        {
        }

        public TextAnchor alignment { get; set; }
    }

    public static class GUI
    {
        /// <summary>
        /// Draws nothing, unlike Unity's GUI.Box.
        /// </summary>
        public static void Box(Rect position, string text, GUIStyle style)
        {
        }
    }

    public static class GUILayout
    {
        public static void Label(string text)
        {
        }
    }

    public static class GUIUtility
    {
        static GUIUtility()
        {
            EngineLoop.Resetting += () => systemCopyBuffer = "";
        }

        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color color)
        {
            return Hex(color.r) + Hex(color.g) + Hex(color.b);
        }

        private static string Hex(float channel)
        {
            return ((byte)Mathf.Round(Mathf.Clamp01(channel) * 255f)).ToString("X2");
        }
    }

    public class MissingReferenceException : System.Exception
    {
    }

    public class MissingComponentException : System.Exception
    {
    }

    public class AssetBundle : Object
    {
    }
}
