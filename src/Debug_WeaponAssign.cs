/*
 * Debug weapon picker: Start loads PowerupSpawnerElement assets and makes one button for each
 * active element, colored by installation type and grouped in a fixed order. Holding LeftControl
 * while Bolt runs with at least one player opens the panel. A click opens the submenu for that
 * weapon at the button's position. The submenu's OnPerformedAction event closes the panel, and
 * releasing the key closes both.
 */
using System.Collections.Generic;
using Bolt;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Debug_WeaponAssign : MonoBehaviour
{

    #region fields
    [SerializeField]
    private TankPropertiesList tankList = null;
    [SerializeField]
    private Transform weaponPanel = null;
    [SerializeField]
    private Button weaponBtnPrefab = null;
    [SerializeField]
    private Color barrelWeaponColor;
    [SerializeField]
    private Color addonWeaponColor;
    [SerializeField]
    private Color superBarrelWeaponColor;
    [SerializeField]
    private Color buffColor;
    [SerializeField]
    private Debug_WeaponAssignSubMenu subMenu;

    /// <summary>
    /// Button counts per category, used to keep the buttons grouped as barrels, add-ons, buffs and
    /// then super weapons, whatever the load order.
    /// </summary>
    private int barrelCount;
    private int addonCount;
    private int buffCount;
    private int superCount;

    private Dictionary<Transform, WeaponInstallation> weapons = new Dictionary<Transform, WeaponInstallation>();
    #endregion

    #region methods
    void Start()
    {
        PowerupSpawnerElement[] powerupElements = Resources.LoadAll<PowerupSpawnerElement>(AssetPathsUtil.powerupElements);
        foreach (PowerupSpawnerElement powerupElement in powerupElements)
        {
            if (powerupElement.active)
            {
                CreateUIButton(powerupElement.weapon);
            }
        }

        weaponPanel.gameObject.SetActive(false);
        subMenu.Initialize(tankList);
        // Any action performed in the submenu closes the whole panel. OnDestroy removes this
        // handler again.
        subMenu.OnPerformedAction += HideWeaponAssigner;
        subMenu.Hide();
    }

    private void OnDestroy()
    {
        subMenu.OnPerformedAction -= HideWeaponAssigner;
    }

    void Update()
    {
        if (!Debug_FeatureSelect.FeatureEnabled(Debug_FeatureSelect.Feature.WEAPON_SELECTION))
        {
            return;
        }

        KeyCode key = KeyCode.LeftControl;

        // Opening needs Bolt running and at least one player in tankList, while releasing the key
        // always closes the panel and the submenu.
        if (Input.GetKeyDown(key) && BoltNetwork.IsRunning && tankList.CurrentPlayers.Count > 0)
        {
            weaponPanel.gameObject.SetActive(true);
        }
        else if (Input.GetKeyUp(key))
        {
            weaponPanel.gameObject.SetActive(false);
            subMenu.Hide();
        }
    }

    private void CreateUIButton(WeaponInstallation weaponInstallation)
    {
        Button weaponBtn = Instantiate(weaponBtnPrefab, weaponPanel);
        weaponBtn.onClick.AddListener(delegate () { OnWeaponButtonClicked(weaponBtn.transform); });
        weapons.Add(weaponBtn.transform, weaponInstallation);

        // Index is the number of buttons in earlier groups plus this group's count, which puts the
        // button at the end of its group. With 2 barrels and 1 add-on, a new buff gets 2+1+1 = 4,
        // so sibling 3. A barrel added after that gets 3, so sibling 2, which pushes the add-on
        // and the buff down one.
        int index = 0;
        var colorBlock = weaponBtn.colors;
        switch (weaponInstallation.InstallationType())
        {
            case WeaponInstallation.InstallationTypeEnum.BARREL:
                colorBlock.normalColor = barrelWeaponColor;
                barrelCount++;
                index = barrelCount;
                break;
            case WeaponInstallation.InstallationTypeEnum.ADDON:
                colorBlock.normalColor = addonWeaponColor;
                addonCount++;
                index = barrelCount + addonCount;
                break;
            case WeaponInstallation.InstallationTypeEnum.BUFF:
                colorBlock.normalColor = buffColor;
                buffCount++;
                index = barrelCount + addonCount + buffCount;
                break;
            case WeaponInstallation.InstallationTypeEnum.SUPERBARREL:
            // Super barrels and super add-ons share one color and one group.
            case WeaponInstallation.InstallationTypeEnum.SUPERADDON:
                colorBlock.normalColor = superBarrelWeaponColor;
                superCount++;
                index = barrelCount + addonCount + buffCount + superCount;
                break;
        }

        weaponBtn.colors = colorBlock;
        weaponBtn.transform.SetSiblingIndex(index - 1);

        weaponBtn.GetComponentInChildren<TextMeshProUGUI>().text = weaponInstallation.weaponName;
    }

    private void OnWeaponButtonClicked(Transform buttonTransform = null)
    {
        if (weapons.TryGetValue(buttonTransform, out WeaponInstallation installation))
        {
            // The submenu opens at the clicked button's world position.
            subMenu.Show(installation, buttonTransform.position);
        }
    }

    private void HideWeaponAssigner()
    {
        weaponPanel.gameObject.SetActive(false);
    }

    #endregion
}
