/*
 * On enable, the server spawns a networked Krokogator for the sibling KrokogatorEggShot, tags it
 * with the shot's owner through a GeneralEntity token, and links it through the shot's Krokogator
 * setter. All eggs share one static list of creatures, and when adding one brings the count to 15,
 * the oldest is destroyed. Entries leave the list only through each creature's
 * OnKrokogatorDestroyed event.
 */
using System.Collections.Generic;
using UnityEngine;
using Tanknarok.Network;

public class Network_KrokogatorEggShot : MonoBehaviour {
    private KrokogatorEggShot shot;
    private static List<KrokogatorBehaviour> krokogators = new List<KrokogatorBehaviour>();

    private const int maxKrokogatorCount = 15;

    void OnEnable() {
        shot = GetComponent<KrokogatorEggShot>();
        CreateKrokogator();
    }

    private void CreateKrokogator()
    {
        if (BoltNetwork.IsServer)
        {
            ProtocolTokens.GeneralEntity token = new ProtocolTokens.GeneralEntity();
            token.playerID = (int)shot.Owner;

            // It spawns at a fixed point with a random yaw, and the int overload of Random.Range
            // gives 0 to 359. KrokogatorEggShot.DestroyShot later moves it to the egg's impact
            // point.
            BoltEntity krokBolt = Network_BoltPrefabFactory.CreateNetworkObject(BoltPrefabs.Bolt_Krokogator, null, new Vector3(200, 0, 200), Quaternion.Euler(0, Random.Range(0, 360), 0), token).networkObject;

            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOT))
            {
                Debug.Log("Create Krokogator");
            }
            
            KrokogatorBehaviour krok = krokBolt.gameObject.GetComponent<KrokogatorBehaviour>();
            krok.OnKrokogatorDestroyed += RemoveKrokogator;
            krokogators.Add(krok);

            if (krokogators.Count >= maxKrokogatorCount)
            {
                // Remove oldest Krocogator
                krokogators[0].DestroyKrokogator();
                BoltNetwork.Destroy(krokogators[0].gameObject);
            }

            shot.Krokogator = krok;
        }
    }

    private void RemoveKrokogator(KrokogatorBehaviour krokogator)
    {
        krokogators.Remove(krokogator);
    }
}
