/// <summary>
/// The emoji slots of a tank's emote bubble, one per "anim_emoji_slot_&lt;i&gt;" clip of its
/// animator; TOTAL_SLOTS counts them.
/// </summary>
public enum EmojiSlots
{
    SLOT_0,
    SLOT_1,
    SLOT_2,
    SLOT_3,
    SLOT_4,
    SLOT_5,
    SLOT_6,
    SLOT_7,
    TOTAL_SLOTS
}
