/*
 * Builds a new TankPropertiesContent for one tank and stores it as the current properties. It
 * copies the default material, sets its shader texture and colors from the palette found for the
 * color key, and then fills in the player, tank, key and honk sounds.
 */
using UnityEngine;

public class TankProperties : MonoBehaviour
{
    [SerializeField]
    private TankPropertiesContent properties = null;
    public TankPropertiesContent Properties { get { return properties; } set { properties = value; } }
    [SerializeField]
    private UnityEngine.Material defaultMaterial = null;
    [SerializeField]
    private AudioClipListVariable honkSounds;
    string mainTex = "_MainTex";
    string rimColor = "_RimColor";
    string silhouetteColor = "_SilhouetteColor";
    string energyColor = "_EnergyColor";
    string textColor = "_TextColor";

    public TankPropertiesContent CreateDefaultTankProperties(TankBehaviour tank, Players playerID, string colorKey)
    {
        properties = new TankPropertiesContent();
        properties.Player = playerID;
        properties.Nickname = "";

        // A copy is made so that per-tank palette values do not change the shared default material
        // asset.
        Material mat = new Material(defaultMaterial);
        mat.enableInstancing = true;

        ColorPalette colorPalette = null;
        ColorMenu.Instance.GetPaletteFromKey(colorKey, out colorPalette);

        mat.SetTexture(mainTex, colorPalette.Texture);
        mat.SetColor(rimColor, colorPalette.RimColor);
        mat.SetColor(silhouetteColor, colorPalette.SilhouetteColor);
        mat.SetColor(energyColor, colorPalette.EnergyColor);
        mat.SetColor(textColor, colorPalette.TextColor);

        properties.PlayerMaterial = mat;
        properties.Tank = tank;
        // The ColorKey setter also looks up ColorPalette for this key. The new object has no
        // OnColorKeyChanged handler yet, so nothing else is notified.
        properties.ColorKey = colorKey;
        // Rumble is switched off here, overriding the field's default of true.
        properties.GameRumble = false;
        properties.SetHondSounds = honkSounds;
        return properties;
    }
}
