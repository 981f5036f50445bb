// Stand-in for UnityEngine EventSystems: the current EventSystem keeps the selected object and tells it and the old one of the change; it sends the host's clicks.
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        private GameObject selected;
        private GameObject hovered;

        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject
        {
            get { return selected; }
        }

        static EventSystem()
        {
            EngineLoop.Resetting += () => current = null;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == this.selected)
            {
                return;
            }
            BaseEventData data = new BaseEventData(this);
            if (this.selected != null)
            {
                foreach (IDeselectHandler handler in Handlers<IDeselectHandler>(this.selected))
                {
                    handler.OnDeselect(data);
                }
            }
            this.selected = selected;
            if (selected != null)
            {
                foreach (ISelectHandler handler in Handlers<ISelectHandler>(selected))
                {
                    handler.OnSelect(data);
                }
            }
        }

        // Host: a pointer click on target, as the input module sends it: the pointer leaves the object it was
        // over and enters this one, the selection is dropped unless this object holds it, then down and click,
        // each to the nearest object up from target that takes the event.
        public void Click(GameObject target)
        {
            PointerEventData data = new PointerEventData(this) { position = Input.mousePosition, button = PointerEventData.InputButton.Left };
            if (target != hovered)
            {
                foreach (IPointerExitHandler handler in Handlers<IPointerExitHandler>(Taker<IPointerExitHandler>(hovered)))
                {
                    handler.OnPointerExit(data);
                }
                hovered = target;
                foreach (IPointerEnterHandler handler in Handlers<IPointerEnterHandler>(Taker<IPointerEnterHandler>(target)))
                {
                    handler.OnPointerEnter(data);
                }
            }
            if (Taker<ISelectHandler>(target) != selected)
            {
                SetSelectedGameObject(null);
            }
            foreach (IPointerDownHandler handler in Handlers<IPointerDownHandler>(Taker<IPointerDownHandler>(target)))
            {
                handler.OnPointerDown(data);
            }
            foreach (IPointerClickHandler handler in Handlers<IPointerClickHandler>(Taker<IPointerClickHandler>(target)))
            {
                handler.OnPointerClick(data);
            }
        }

        // The nearest object from target up its parents with an active script that takes the event.
        private static GameObject Taker<T>(GameObject target)
        {
            for (Transform t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                foreach (T handler in Handlers<T>(t.gameObject))
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        // The active and enabled scripts on target that take the event.
        private static System.Collections.Generic.IEnumerable<T> Handlers<T>(GameObject target)
        {
            if (target == null)
            {
                yield break;
            }
            foreach (T handler in target.GetComponentsInChildren<T>())
            {
                if (((Component)(object)handler).gameObject == target && ((Behaviour)(object)handler).isActiveAndEnabled)
                {
                    yield return handler;
                }
            }
        }

        private void OnEnable()
        {
            if (current == null)
            {
                current = this;
            }
        }

        private void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
        }
    }
}
