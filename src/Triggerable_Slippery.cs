public class Triggerable_Slippery : Triggerable {
    public bool Slippery { get; set; } = false;

    /// <summary>
    /// Only sets Slippery; the base is not called, so TriggerableBool and OnTriggered are left
    /// untouched.
    /// </summary>
    public override void Trigger(bool value) {
        Slippery = value;
    }
}
