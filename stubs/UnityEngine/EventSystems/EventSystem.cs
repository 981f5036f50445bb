// Stand-in for UnityEngine EventSystems: the current EventSystem keeps the selected object and tells it and the old one of the change.
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        private GameObject selected;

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

        private static System.Collections.Generic.IEnumerable<T> Handlers<T>(GameObject target)
        {
            foreach (T handler in target.GetComponentsInChildren<T>(true))
            {
                if (((Component)(object)handler).gameObject == target)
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
