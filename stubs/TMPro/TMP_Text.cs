// Stand-in for TextMeshPro: text components keep their text, colour and font material; nothing is drawn.
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [field: SerializeField]
        public string text { get; set; } = "";

        [field: SerializeField]
        public Material fontSharedMaterial { get; set; }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public void SetText(StringBuilder sourceText)
        {
            text = sourceText.ToString();
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
