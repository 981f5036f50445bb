/*
 * Data for one emoji: name, key, animation clip, thumbnail, jump curve asset, a Z rotation held to
 * ±180 in the inspector, and an FMOD event.
 */
using FMODUnity;
using UnityEngine;

[CreateAssetMenu(fileName = "ES_emojiname", menuName = "Scriptable Object/Special/Emojis/Emoji Setting")]
public class EmojiSettings : ScriptableObject
{
	public string displayName;
    public string key;
    public AnimationClip animation;
    public Sprite thumbnail;
    public AnimationCurveVariable jumpCurve;
    [Range(-180f, 180f)]
	public float zRotation;
	[EventRef]
    public string sfx;
}
