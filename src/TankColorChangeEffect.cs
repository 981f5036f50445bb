/// <summary>
/// Adds splat painting to the base color change effect, using the painters found under the color
/// change particle after the base Start has run.
/// </summary>
public class TankColorChangeEffect : ColorChangeEffect
{
    private SplatTexturePainter[] splatTexturePainters;

    protected override void Start()
    {
        base.Start();
        splatTexturePainters = colorChangeParticle.GetComponentsInChildren<SplatTexturePainter>();
    }

    protected override void ColorEffect(TankPropertiesContent tank)
    {
        base.ColorEffect(tank);

        // When another player's tank changes color, only the base effect runs and nothing is
        // splatted.
        if (tank.Player == tankProperties.Player)
        {
            foreach (SplatTexturePainter painter in splatTexturePainters)
            {
                painter.ChangeBrushTint(tankProperties.PlayerMaterial.GetColor("_EnergyColor"));
                painter.TriggerSplat();
            }
        }
    }
}
