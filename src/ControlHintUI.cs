/*
 * Shows a control hint over a tank when it has installed a barrel weapon or addon other than its
 * starting one and has not fired it for a while. Activate subscribes to the tank's TankShooting
 * events: installs arm a per-slot flag and countdown, and firing a slot or reinstalling its
 * starting weapon hides that slot's hint. Update counts down, shows a hint at zero, follows the
 * tank on screen and tints the texts; Deactivate unsubscribes and hides both hints.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ControlHintUI : MonoBehaviour {

    private TankPropertiesContent tank;
    private TankShooting tankShooting;

    private bool hasBarrelWeaponInstalled = false;
    private float barrelShotTimer = 0;

    private bool hasAddonInstalled = false;
    private float addonShotTimer = 0;


    [SerializeField]
    private RectTransform barrelHint;
    [SerializeField]
    private RectTransform addonHint;
    private RectTransform hintParent;
    [SerializeField]
    private float showHintDelay = 10;

    private string initialBarrelWeapon = "";
    private string initialAddonWeapon = "";
    private Material playerMaterial;
    private Color currentColor;

    private Camera cameraRef;

    /// <summary>
    /// Every Text under this object, hint labels included, is tinted with the player's text color.
    /// </summary>
    private List<Text> imageComponents = new List<Text>();

    /// <summary>
    /// Must run before Activate, since Update uses the cached camera and hint parent.
    /// </summary>
    public void Initialize() {
        imageComponents.AddRange(GetComponentsInChildren<Text>());

        barrelHint.gameObject.SetActive(false);
        addonHint.gameObject.SetActive(false);
        cameraRef = Camera.main;
        hintParent = GetComponent<RectTransform>();
    }

    public void Activate(TankPropertiesContent tank) {
        tankShooting = tank.Tank.GetComponent<TankShooting>();

        playerMaterial = tank.PlayerMaterial;

        // Later installs are compared against these names to decide whether a hint is armed.
        initialAddonWeapon = tankShooting.InitialAddonWeapon.weaponName;
        initialBarrelWeapon = tankShooting.InitialBarrelWeapon.weaponName;
        tankShooting.OnInstallNewBarrelWeapon += OnInstallNewBarrelWeapon;
        tankShooting.OnInstallNewAddon += OnInstallAddon;
        tankShooting.OnShootWeapon += DeactivateWeapon;
    }

    public void Deactivate() {
        if (tankShooting != null) {
            tankShooting.OnInstallNewBarrelWeapon -= OnInstallNewBarrelWeapon;
            tankShooting.OnInstallNewAddon -= OnInstallAddon;
            tankShooting.OnShootWeapon -= DeactivateWeapon;
        }

        DeactivateHint(ref hasBarrelWeaponInstalled, barrelHint);
        DeactivateHint(ref hasAddonInstalled, addonHint);

        tankShooting = null;
    }

    private void OnInstallNewBarrelWeapon(string weapon) {
        ShowWeaponHint(initialBarrelWeapon, weapon, ref hasBarrelWeaponInstalled, ref barrelShotTimer, barrelHint);
    }

    private void OnInstallAddon(string weapon) {
        ShowWeaponHint(initialAddonWeapon, weapon, ref hasAddonInstalled, ref addonShotTimer, addonHint);
    }

    /// <summary>
    /// A weapon other than the initial one arms the countdown at showHintDelay; installing again
    /// restarts it but leaves a shown hint visible, and reinstalling the initial weapon hides the
    /// hint.
    /// </summary>
    private void ShowWeaponHint(string initialWeapon, string weapon, ref bool weaponInstalled, ref float timer, RectTransform hint) {
        if (weapon != initialWeapon) {
            weaponInstalled = true;
            timer = showHintDelay;
        } else {
            DeactivateHint(ref weaponInstalled, hint);
        }
    }

    private void DeactivateWeapon(TankShooting.WeaponType weaponType) {
        switch (weaponType) {
            case TankShooting.WeaponType.BARREL:
                DeactivateHint(ref hasBarrelWeaponInstalled, barrelHint);
                break;
            case TankShooting.WeaponType.ADDON:
                DeactivateHint(ref hasAddonInstalled, addonHint);
                break;
        }
    }

    /// <summary>
    /// Clearing the flag also stops UpdateHint, so the hint returns only after another install.
    /// </summary>
    private void DeactivateHint(ref bool hasWhatTriggersHint, RectTransform hint) {
        if (hasWhatTriggersHint) {
            hint.gameObject.SetActive(false);
            hasWhatTriggersHint = false;
        }
    }

    private void Update() {
        if (tankShooting == null) return;
        UpdateColor();
        UpdateBarrel();
    }


    private void UpdateColor() {
        if (playerMaterial != null) {
            // Polled each frame; texts are recolored only when the material's color changes.
            Color color = playerMaterial.GetColor("_TextColor");
            if (color != currentColor) {
                currentColor = color;
                foreach (var imageComponent in imageComponents) imageComponent.color = currentColor;
            }
        }
    }

    private void UpdateBarrel() {
        UpdateHint(ref addonShotTimer, hasAddonInstalled, addonHint);
        UpdateHint(ref barrelShotTimer, hasBarrelWeaponInstalled, barrelHint);
        // Keeps the hints over the tank by moving their parent to the tank's screen position each
        // frame.
        hintParent.position = cameraRef.WorldToScreenPoint(tankShooting.transform.position);
    }

    private void UpdateHint(ref float timer, bool hasWhatTriggersHint, RectTransform hint) {
        if (hasWhatTriggersHint) {
            // Example: with the default delay of 10, a hint appears once 10 seconds pass after the
            // install without that slot firing.
            timer = Mathf.Max(timer - Time.deltaTime, 0);
            if (timer == 0 && !hint.gameObject.activeSelf) {
                hint.gameObject.SetActive(true);
            }
        }
    }
}
