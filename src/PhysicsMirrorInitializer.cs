/*
 * On Awake, sets up the static PhysicsMirror from serialized prefabs and the shared tank list. It
 * then keeps the mirror's dummy tanks in step with that list. Tanks already in the list are added
 * immediately, and later additions and removals arrive through the list's events, which are
 * unsubscribed on destroy.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PhysicsMirrorInitializer : MonoBehaviour
{
    [SerializeField] private GameObject tankDummyPrefab = default;
    [SerializeField] private GameObject levelBoundsDummyPrefab = default;
    [SerializeField] private TankPropertiesList tankList = default;

    public void Awake()
    {
        PhysicsMirror.Initialize(tankDummyPrefab, levelBoundsDummyPrefab, tankList);

        tankList.OnTankAdded += OnTankAdded;
        tankList.OnTankRemoved += OnTankRemoved;
        
        foreach (var tank in tankList.Variable)
        {
            // Tanks added before this point raised no event, so they are replayed here. AddTank
            // skips players it already has.
            OnTankAdded(tank);
        }
    }

    private void OnDestroy()
    {
        tankList.OnTankAdded -= OnTankAdded;
        tankList.OnTankRemoved -= OnTankRemoved;
    }

    private void OnTankAdded(TankPropertiesContent tank)
    {
        PhysicsMirror.AddTank(tank);
    }

    private void OnTankRemoved(TankPropertiesContent tank)
    {
        PhysicsMirror.RemoveTank(tank.Player);
    }

    private void OnLocalTankAdded(TankPropertiesContent tank)
    {
        PhysicsMirror.RemoveTank(tank.Player);
    }
}
