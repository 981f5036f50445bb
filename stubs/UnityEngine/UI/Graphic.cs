// Stand-in for UnityEngine UI: graphics (Image, RawImage, Text) keep their colour, sprite, fill and text; nothing is drawn.
namespace UnityEngine.UI
{
    public abstract class Graphic : EventSystems.UIBehaviour
    {
        private RectTransform rect;

        [field: SerializeField]
        public Color color { get; set; } = Color.white;

        public RectTransform rectTransform
        {
            get
            {
                if (rect == null)
                {
                    // Adds one when missing, whereas Unity graphics always come with one.
                    rect = GetComponent<RectTransform>() ?? gameObject.AddComponent<RectTransform>();
                }
                return rect;
            }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [field: SerializeField]
        public Sprite sprite { get; set; }

        [field: SerializeField]
        public float fillAmount { get; set; } = 1f;
    }

    public class RawImage : MaskableGraphic
    {
    }

    public class Text : MaskableGraphic
    {
        [field: SerializeField]
        public string text { get; set; } = "";
    }
}
