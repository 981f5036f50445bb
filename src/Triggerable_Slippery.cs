/// <summary>
/// Trigger that also records its value as Slippery before notifying.
/// </summary>
public class Triggerable_Slippery : Triggerable {
    public bool Slippery { get; set; } = false;

    public override void Trigger(bool value) {
        Slippery = value;
        base.Trigger(value);
    }
}
