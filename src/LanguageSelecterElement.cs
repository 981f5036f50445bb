/*
 * Asset that pairs a flag sprite with the language the selection screen applies.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "Language", menuName = "Scriptable Object/Localization/LanguageSelecterElement")]
public class LanguageSelecterElement : ScriptableObject
{
    public Sprite flag;
    public SystemLanguage language;
}
