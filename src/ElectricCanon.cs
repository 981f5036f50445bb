/*
 * Fires pooled shots from spawnPoint along this object's forward axis at a fixed interval while
 * enabled. OnEnable builds the pool once under a child PoolParent object and then starts Shoot.
 * Every shotRate seconds, Shoot takes a free shot, places it, sets its velocity to forward times
 * shotPower and activates it.
 */
using System.Collections.Generic;
using UnityEngine;

public class ElectricCanon : MonoBehaviour
{
    [SerializeField]
    private BaseShot shotPrefab;
    [SerializeField]
    private float shotRate = 1f;
    [SerializeField]
    private int poolSize = 10;

    private List<BaseShot> shotPool = new List<BaseShot>();

    [SerializeField]
    private float shotPower = 10f;

    private Transform poolParent;

    [SerializeField]
    private Transform spawnPoint;

    /// <summary>
    /// The pool is built only on the first enable, but every enable starts a fresh Shoot loop.
    /// </summary>
    private void OnEnable()
    {
        if (shotPool.Count == 0)
            CreateShotPool();

        StartCoroutine(Shoot());
    }

    private void CreateShotPool()
    {
        poolParent = new GameObject().transform;
        poolParent.name = "PoolParent";
        poolParent.parent = transform;

        for (int i = 0; i < poolSize; i++)
        {
            CreateNewShot();
        }
    }

    private BaseShot CreateNewShot()
    {
        var instance = Instantiate(shotPrefab);

        instance.transform.parent = poolParent;
        shotPool.Add(instance);
        instance.gameObject.SetActive(false);
        return instance;
    }

    private System.Collections.IEnumerator Shoot()
    {
        while (gameObject.activeSelf)
        {
            yield return new WaitForSeconds(shotRate);

            // Get available shot or create a new one if needed
            var shot = GetShot();

            shot.transform.position = spawnPoint.position;
            shot.SetVelocity(this.transform.forward * shotPower);
            shot.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Inactive shots count as free. When all are in flight the pool grows by one, so it ends at
    /// poolSize plus any extra demand.
    /// </summary>
    private BaseShot GetShot()
    {
        foreach (var shot in shotPool)
        {
            if (!shot.gameObject.activeInHierarchy)
            {
                return shot;
            }
        }

        return CreateNewShot();
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.DrawLine(transform.position, transform.position + transform.forward);
    }

}
