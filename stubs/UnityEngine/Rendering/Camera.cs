// Stand-in for UnityEngine Camera: main is the first enabled camera tagged MainCamera; screen points use a plain perspective projection over Screen's size.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>
        /// Fixed in this stub, unlike Unity, where nearClipPlane is a settable property (default
        /// 0.3).
        /// </summary>
        private const float NearClipPlane = 0.3f;

        [field: SerializeField]
        public float fieldOfView { get; set; } = 60f;

        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.enabled && camera.gameObject.activeInHierarchy && camera.gameObject.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        private float HalfHeight
        {
            get { return (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }
        }

        /// <summary>
        /// Always the screen's ratio here, unlike Unity, where aspect follows the camera's viewport
        /// and can be set.
        /// </summary>
        private float Aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float x = local.x / (local.z * HalfHeight * Aspect);
            float y = local.y / (local.z * HalfHeight);
            return new Vector3((x + 1f) * 0.5f * Screen.width, (y + 1f) * 0.5f * Screen.height, local.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float x = (position.x / Screen.width * 2f - 1f) * HalfHeight * Aspect;
            float y = (position.y / Screen.height * 2f - 1f) * HalfHeight;
            Vector3 onNearPlane = transform.rotation * new Vector3(x, y, 1f) * NearClipPlane;
            return new Ray(transform.position + onNearPlane, onNearPlane);
        }
    }
}
