/*
 * A debug popup that applies the weapon installation passed to Show to one tank or to every tank
 * in tankList, or makes it their default weapon. Initialize must run before Show, which places the
 * panel, stores the weapon and shows only the buttons for players in the list. The button handlers
 * then act on that stored weapon.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Debug_WeaponAssignSubMenu: MonoBehaviour {
    private TankPropertiesList tankList;
    private WeaponInstallation selectedWeapon;
    private RectTransform rectTrans;

    [SerializeField]
    private List<GameObject> playerButtons = new List<GameObject>();

    public Action OnPerformedAction;

    public void Initialize(TankPropertiesList tankList) {
        this.tankList = tankList;
        rectTrans = GetComponent<RectTransform>();
    }


    public void Show(WeaponInstallation weaponInstallation, Vector3 position) {
        rectTrans.position = position;

        selectedWeapon = weaponInstallation;

        for (int i = 0; i < playerButtons.Count; i++) {
            playerButtons[i].SetActive(false);
        }

        // Every button was hidden above, so only players present in the list end up visible.
        foreach (var item in tankList.Variable) {
            playerButtons[(int)item.Player].SetActive(true);
        }

        gameObject.SetActive(true);
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Takes an int so a UI button can pass its player index, which is cast straight to Players.
    /// </summary>
    public void PlayerSelected(int choice) {
        SetWeaponForPlayer((Players)choice);
    }


    private void SetWeaponForPlayer(Players player) {
        var tank = tankList.GetTank(player);
        var chassis = tank.Tank;

        var sh = chassis.GetComponent<TankShooting>();
        sh.SetWeapon(selectedWeapon, true, false);

        OnPerformedAction?.Invoke();
    }

    public void AllPlayers() {
        foreach (var item in tankList.Variable) {
            var chassis = item.Tank;
            var sh = chassis.GetComponent<TankShooting>();
            sh.SetWeapon(selectedWeapon, true, false);
        }

        OnPerformedAction?.Invoke();
    }

    /// <summary>
    /// Unlike the other handlers, this does not raise OnPerformedAction.
    /// </summary>
    public void SetAsDefault() {

        foreach (var item in tankList.Variable) {
            var chassis = item.Tank;
            var sh = chassis.GetComponent<TankShooting>();
            sh.SetWeaponAsDefault(selectedWeapon);
        }
    }
}
