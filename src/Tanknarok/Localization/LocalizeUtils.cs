using System.Collections.Generic;
using UnityEngine;

namespace Tanknarok.Localization
{
    /// <summary>
    /// Language files are Resources assets named after the SystemLanguage value. For example,
    /// French loads "LocalizationTool/LanguageFiles/French".
    /// </summary>
    public class LocalizeUtils
    {
        /// <summary>
        /// Localization tool codenames as a location within the resources directory
        /// </summary>
        private const string STR_LOCALIZATIONTOOL_PREFIX = "LocalizationTool/";
        public const string STR_LOCALIZATION_PREFIX = "LanguageFiles/";
        private const string STR_LOCALIZATION_KEY = "game_language";

        public static TextAsset FindLocalizationFile(SystemLanguage language)
        {
            string languageString = language.ToString();
            string filePath = STR_LOCALIZATIONTOOL_PREFIX + STR_LOCALIZATION_PREFIX + languageString;
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
            {
                Debug.Log("Localization file path: " + filePath);
            }

            return Resources.Load(filePath, typeof(TextAsset)) as TextAsset;
        }

        /// <summary>
        /// Saved as an int in PlayerPrefs under "game_language", the key SystemLanguageSelect
        /// reads at the next start. If nothing is saved yet, it falls back to
        /// the OS language. Setting it saves to disk immediately.
        /// </summary>
        public static SystemLanguage PlayerLanguage
        {
            get => (SystemLanguage) PlayerPrefs.GetInt(STR_LOCALIZATION_KEY, (int) Application.systemLanguage);
            set
            {
                PlayerPrefs.SetInt(STR_LOCALIZATION_KEY, (int) value);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Loads localization text file as dictionary data structure
        /// </summary>
        /// <param name="currentLocalizationText"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GenerateDictionaryFromLanguageFile(TextAsset currentLocalizationText)
        {
            Dictionary<string, string> localizationDictionary = new Dictionary<string, string>();

            // A null asset gives an empty table, not null.
            if(currentLocalizationText == null)
            {
                return localizationDictionary;
            }

            var lines = currentLocalizationText.text.Split(new string[] {"\r\n", "\n\r", "\n"},
                System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < lines.Length; i++)
            {
                string[] values = lines[i].Split(new char[] {'\t', '='}, 2);
                if (values.Length == 2)
                {
                    string key = values[0].Trim();
                    string value = values[1].Trim();
                    localizationDictionary.Add(key, value);
                }
            }

            return localizationDictionary;
        }

        public static List<string> ConvertKeyListToSTringList(List<LocalizationKey> keys)
        {
            List<string> strings = new List<string>();

            foreach (var key in keys)
            {
                strings.Add(key.ToString());
            }

            return strings;
        }
    }
}
