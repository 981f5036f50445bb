/*
 * Asset pairing a radial menu icon with the selection behaviour used for it, creatable from the
 * editor's asset menu.
 */
using UnityEngine;

namespace Tanknarok.Chat
{ 
    [CreateAssetMenu(fileName = "RadialMenuElementContent", menuName = "Scriptable Object/Special/RadialMenu/Content", order = 1)]
    public class RadialMenuElementContent : ScriptableObject
    {
        public Sprite icon;
        public RadialMenuSelectionBehaviour selectionBehaviour;
    }
}
