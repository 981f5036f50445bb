/*
 * A RuntimeSet of sprites, created from the asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Sprite List", menuName = "Scriptable Object/Collection/Sprite List", order = 1)]
public class SpriteList : RuntimeSet<Sprite>
{
}
