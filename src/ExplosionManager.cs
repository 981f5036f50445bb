/*
 * Places pooled explosion effects in the world through the shared Instance that Initialize sets.
 * Both SpawnExplosion overloads go through Spawn, and the position-only overload uses identity
 * rotation.
 */
using UnityEngine;

public class ExplosionManager : MonoBehaviour
{
    public static ExplosionManager Instance;

    public void Initialize()
    {
        Instance = this;
    }

    private ObjectPool poolTemp = null;
    private Quaternion identityRot = Quaternion.identity;

    public void SpawnExplosion(ObjectPool poolReference, Vector3 position, Quaternion rotation)
    {
        Spawn(poolReference, position, rotation);
    }

    public void SpawnExplosion(ObjectPool poolReference, Vector3 position)
    {
        Spawn(poolReference, position, identityRot);
    }

    private void Spawn(ObjectPool poolReference, Vector3 position, Quaternion rotation)
    {
        // The pool is looked up by the reference's DisplayName, so the object comes from the
        // registered pool with that name; poolTemp is overwritten on every call.
        ObjectPoolManager.GetPool(poolReference.DisplayName, out poolTemp);
        GameObject go = poolTemp.GetAvailable();

        go.transform.position = position;
        go.transform.rotation = rotation;

        go.SetActive(true);
    }
}
