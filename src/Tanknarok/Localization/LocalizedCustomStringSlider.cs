/*
 * A LocalizedText variant that, on a language change, takes its key from the slider's current
 * Variable instead of textKey.
 */
using UnityEngine;

namespace Tanknarok.Localization
{
    public class LocalizedCustomStringSlider : LocalizedText
    {
        [SerializeField]
        private StringSliderCustom stringSlider = null;

        protected override void OnLanguageChanged()
        {
            if (!initialized)
            {
                Initialize();
            }

            UpdateTextFromKey(stringSlider.Variable);
        }
    }
}
