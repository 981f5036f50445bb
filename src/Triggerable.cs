/*
 * Stores a boolean trigger value and then notifies OnTriggered subscribers; subclasses may extend
 * Trigger.
 */
using System;
using UnityEngine;

public class Triggerable : MonoBehaviour {
    public Action OnTriggered;

    public bool TriggerableBool { get; set; }

    public virtual void Trigger(bool value) {
        TriggerableBool = value;
        OnTriggered?.Invoke();
    }
}
