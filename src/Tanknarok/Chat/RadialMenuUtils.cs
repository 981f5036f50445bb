/*
 * Loads every RadialMenuElementContent asset under AssetPathsUtil.iconPath on first use and serves
 * icons and selection behaviours by index. Each loaded selection behaviour is reset while loading.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tanknarok.Chat
{
    public class RadialMenuUtils : MonoBehaviour
    {
        private static List<RadialMenuElementContent> elementContents = new List<RadialMenuElementContent>();
        private static bool initialized = false;

        //-----------------------------------------------------------------------------------------
        public static void Initialize()
        {
            elementContents.AddRange(Resources.LoadAll<RadialMenuElementContent>(AssetPathsUtil.iconPath));
            foreach(var content in elementContents)
                content.selectionBehaviour.Reset();

            initialized = true;
        }

        //-----------------------------------------------------------------------------------------
        public static Sprite GetIcon(int index)
        {
            // The getters run Initialize only while initialized is false, so loading happens on
            // the first lookup.
            if(!initialized)
                Initialize();

            return elementContents[ClampedIndex(index)].icon;
        }

        //-----------------------------------------------------------------------------------------
        public static RadialMenuSelectionBehaviour GetSelectionBehaviour(int index)
        {
            if (!initialized)
                Initialize();

            return elementContents[ClampedIndex(index)].selectionBehaviour;
        }

        /// <summary>
        /// Out-of-range indices are clamped to the first or last loaded entry, e.g. -3 gives 0 and
        /// 99 gives Count - 1.
        /// </summary>
        private static int ClampedIndex(int index) => Mathf.Clamp(index, 0, elementContents.Count - 1);
    }
}
