// Stand-in for UnityEngine UI: RectTransform is a Transform that also keeps its size; screen points come from the camera's plain projection.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        [field: SerializeField]
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
            {
                return new Vector2(worldPoint.x, worldPoint.y);
            }
            return cam.WorldToScreenPoint(worldPoint);
        }
    }
}
