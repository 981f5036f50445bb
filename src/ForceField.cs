/*
 * Drives a force-field shader from the live tank list. Each tank present switches on its player's
 * toggle in the material, and every frame that tank's world position is written into its player's
 * position property. Awake works on a copy of the material, subscribes to the list's add and
 * remove events and registers tanks already present; OnDisable clears the map and unsubscribes.
 * Player values index the four-entry property-name arrays, so they must cast to 0 through 3.
 */
using System.Collections.Generic;
using UnityEngine;

public class ForceField : MonoBehaviour
{
    [SerializeField]
    private Material forceFieldMaterial;

    [SerializeField]
    private MeshRenderer meshRenderer;

    [SerializeField]
    private TankPropertiesList tanks;

    private Dictionary<Players, Transform> tanksList = new Dictionary<Players, Transform>();

    private string[] toggleProperties = { "_PLAYER1Toggle", "_PLAYER2Toggle", "_PLAYER3Toggle", "_PLAYER4Toggle" };
    
    private string[] positionProperties = { "_PositionPLAYER1", "_PositionPLAYER2", "_PositionPLAYER3", "_PositionPLAYER4" };

    private bool active;

    private void Awake()
    {
        tanksList.Clear();
        // Assigning a copy keeps the toggle and position changes on this renderer instead of on
        // the shared material asset.
        forceFieldMaterial = new Material(forceFieldMaterial);
        meshRenderer.material = forceFieldMaterial;
        tanks.OnTankAdded += AddTank;
        tanks.OnTankRemoved += RemoveTank;

        foreach (var tank in tanks.Variable)
        {
            if (tank.Tank != null)
            {
                AddTank(tank);
            }
        }
    }

    private void OnDisable()
    {
        tanksList.Clear();
        tanks.OnTankAdded -= AddTank;
        tanks.OnTankRemoved -= RemoveTank;
    }

    private void AddTank(TankPropertiesContent tank)
    {
        active = true;
        // Dictionary.Add throws if the same player is added twice without a removal in between.
        tanksList.Add(tank.Player, tank.Tank.transform);
        forceFieldMaterial.SetInt(toggleProperties[(int)tank.Player], 1);
    }

    private void RemoveTank(TankPropertiesContent tank)
    {
        active = false;
        tanksList.Remove(tank.Player);
        forceFieldMaterial.SetInt(toggleProperties[(int)tank.Player], 0);
    }

    private void Update()
    {
        // Reads every listed tank's transform each frame; entries without a tank object are skipped.
        foreach(var tank in tanks.Variable)
        {
            if (tank.Tank == null)
            {
                continue;
            }
            var tankPosition = tank.Tank.transform.position;
            forceFieldMaterial.SetVector(
                positionProperties[(int)tank.Player], 
                tank.Tank.transform.position);
        }
    }
}
