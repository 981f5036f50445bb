/*
 * Plays emotes above a tank. Initialize binds each emoji's animation clip into a slot of an
 * AnimatorOverrideController. TriggerEmoji resets the display, applies the slot's rotation, sound
 * and tank jump curve, and fires the slot's animator trigger. Update then runs for duration
 * seconds, pinning the element to the tank's screen position and driving height and scale from two
 * curves. SetSlot keeps the slots dictionary and the override controller in step, which lets
 * ChangeSlot swap an emote at runtime.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class EmojiPlayer : MonoBehaviour
{
    [Header("Visuals")] 
    [SerializeField] private Animator emojiAnimator;
    [SerializeField] private RectTransform movementParent;
    private RectTransform rectTransform;

    [SerializeField] private float yStartOffset = 20f;
    [SerializeField] private float totalYMoveDistance = 2f;

    private Vector3 initPosition;
    private Vector3 endPosition;
    private Vector3 initScale = Vector3.one;
    
    [Header("Animation Curves")]
    [SerializeField] private AnimationCurveVariable yMovementCurve;
    [SerializeField] private AnimationCurveVariable scaleCurve;

    [Header("Settings")]
    [SerializeField] private float duration = 1f;
    private float timer = 0f;

    Dictionary<int, EmojiSettings> slots = new Dictionary<int, EmojiSettings>();
    
    AnimatorOverrideController overrideController;

    private const string animClipPrefix = "anim_emoji_";
    private const string slotPrefix = "slot_";

    private Transform followTransform;
    private Camera mainCamera;
    private EmojiSettings tempEmoSetting;

    private TankJumping tankJumping;

    public void Initialize(EmojiSettings[] emojiSettings, TankPropertiesContent tank)
    {
        rectTransform = GetComponent<RectTransform>();
        mainCamera = Camera.main;
        // The rise begins yStartOffset above the parent's starting local position.
        initPosition = movementParent.localPosition + Vector3.up * yStartOffset;

        endPosition = initPosition + Vector3.up * (totalYMoveDistance + yStartOffset);

        // Zero scale, with the timer already at duration, keeps the element hidden and Update idle
        // until the first trigger.
        movementParent.localScale = Vector3.zero;
        timer = duration;

        overrideController = new AnimatorOverrideController(emojiAnimator.runtimeAnimatorController);

        // emojiSettings must hold at least TOTAL_SLOTS entries; slot i uses a clip key and a
        // trigger name built from i.
        for (int i = 0; i < (int) EmojiSlots.TOTAL_SLOTS; i++)
        {
            SetSlot(i, emojiSettings[i]);
        }
        
        emojiAnimator.runtimeAnimatorController = overrideController;

        followTransform = tank.Tank.transform;
        tankJumping = tank.Tank.TankJumping;
    }

    void SetSlot(int slot, EmojiSettings emojiSetting)
    {
        // The override key is the placeholder clip name, for example anim_emoji_slot_2 for slot 2,
        // and it must match a clip in the base controller.
        overrideController[GetAnimClipTag(slot)] = emojiSetting.animation;
        AddToSlotsDictionary(slot, emojiSetting);
    }
    
    public void ChangeSlot(int slot, EmojiSettings emojiSetting)
    {
        SetSlot(slot, emojiSetting);
    }

    void AddToSlotsDictionary(int slot, EmojiSettings emojiSetting)
    {
        if (slots.ContainsKey(slot))
        {
            slots[slot] = emojiSetting;
            return;
        }
        
        slots.Add(slot, emojiSetting);
    }

    public void TriggerEmoji(int slot)
    {
        ResetEmojiPlayer();
        
        // Indexing the dictionary throws KeyNotFoundException for a slot that was never set.
        tempEmoSetting = slots[slot];
        movementParent.localRotation = Quaternion.Euler(0,0,tempEmoSetting.zRotation);
        RuntimeManager.PlayOneShot(tempEmoSetting.sfx);
        
        tankJumping.Emote(tempEmoSetting.jumpCurve);
        
        emojiAnimator.SetTrigger(GetSlotTag(slot));

        // Replaces the end position computed in Initialize, so the rise covers totalYMoveDistance
        // without the extra yStartOffset.
        endPosition = initPosition + Vector3.up * totalYMoveDistance;
    }

    private void Update()
    {
        if (timer < duration)
        {
            float t = UpdateTimer();
            Move(t);
            Scale(t);
        }
    }

    float UpdateTimer()
    {
        // Clamped so that t ends at exactly 1 and Update stops afterwards.
        timer = Mathf.Min(timer + Time.deltaTime, duration);
        return timer / duration;
    }

    void Move(float t)
    {
        // Re-projects the tank's world position every frame so the emote follows it across the
        // screen.
        rectTransform.position = mainCamera.WorldToScreenPoint(followTransform.position);
        float yMovement = yMovementCurve.Variable.Evaluate(t);
        movementParent.localPosition = Vector3.Lerp(initPosition, endPosition, yMovement);
    }

    void Scale(float t)
    {
        float scaleLerp = scaleCurve.Variable.Evaluate(t);
        movementParent.localScale = initScale * scaleLerp;
    }

    void ResetEmojiPlayer()
    {
        movementParent.localPosition = initPosition;
        movementParent.localScale = initScale;
        timer = 0;
    }

    string GetSlotTag(int slot) { return slotPrefix + slot; }
    string GetAnimClipTag(int slot) { return animClipPrefix + slotPrefix + slot; }
}
