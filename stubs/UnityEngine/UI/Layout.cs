// Stand-in for UnityEngine UI: canvas groups, layout groups and the graphic raycaster keep their settings; the raycaster finds nothing (nothing is drawn).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        [field: SerializeField]
        public float alpha { get; set; } = 1f;
    }
}

namespace UnityEngine.UI
{
    public class GridLayoutGroup : UIBehaviour
    {
        [field: SerializeField]
        public int constraintCount { get; set; } = 2;

        [field: SerializeField]
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

        [field: SerializeField]
        public Vector2 spacing { get; set; }
    }

    public class GraphicRaycaster : UIBehaviour
    {
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
        }
    }
}
