/*
 * Host-only global listener, created by Bolt in host mode, that holds back client readiness during
 * level loading and checks clients' area-of-effect requests. Ready notices that arrive while the
 * game loop is loading are queued. They are released to Network_ConnectionManager.SetReadyClient
 * once the GameManager leaves a loading state; at other times they pass straight through. An
 * area-of-effect request is accepted only from the connection that owns the named player, and only
 * when no blocker-layer geometry lies between origin and impact point. Its damage and radius then
 * come from the host's shot prefab.
 */
using System.Collections.Generic;
using Bolt;
using UdpKit;
using UnityEngine;

namespace Tanknarok.Network
{
    [BoltGlobalBehaviour(BoltNetworkModes.Host)]
    public class ServerCallbacksMain : GlobalEventListener
    {
        Dictionary<BoltConnection, bool> clientsRecievedAndInitializedTanks = new Dictionary<BoltConnection, bool>();
        private bool allClientsInitialized = true;
        List<BoltConnection> playersWaitingToJoin = new List<BoltConnection>();

        private Vector3 impactDirection;
        private LayerMask worldCollisionMask;

        private bool initialized = false;

        private GameManager gameManager;
        private Queue<BoltConnection> ClientsToBeSetReady = new Queue<BoltConnection>();

        public void Awake()
        {
            // The scene must contain an object tagged GameController with a GameManager when this
            // wakes. If none exists, FindGameObjectWithTag returns null and this line throws.
            gameManager = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameManager>();
            gameManager.OnGameLoopStateChanged += OnGameLoopStateChanged;
        }

        private void Initialize()
        {
            // The line-of-sight raycast tests only the blocker layer; for example, a blockerLayer
            // of 8 gives the mask 1 << 8 = 256.
            worldCollisionMask = (1 << TagsAndLayersUtil.blockerLayer);
            initialized = true;
        }

        void OnGameLoopStateChanged(GameLoopState gameLoopState)
        {
            if (gameLoopState != GameLoopState.LOADING_NEXT && gameLoopState != GameLoopState.INITIAL_LOADING)
            {
                // Releases every queued connection in the order it arrived.
                while(ClientsToBeSetReady.Count > 0)
                {
                    Network_ConnectionManager.SetReadyClient(ClientsToBeSetReady.Dequeue());
                }
            }
        }

        public override void BoltStartDone()
        {
        }

        public override void OnEvent(ClientRecievedAndTankInitialized evnt)
        {
            // During loading, readiness is deferred through the queue, and OnGameLoopStateChanged
            // releases it later.
            if (GameManager.gameLoopState == GameLoopState.LOADING_NEXT || GameManager.gameLoopState == GameLoopState.INITIAL_LOADING)
            {
                ClientsToBeSetReady.Enqueue(evnt.RaisedBy);
            }
            else
            {
                Network_ConnectionManager.SetReadyClient(evnt.RaisedBy);
            }
        }
        

        private bool RequestIsValid(AoERequestEvent evnt)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOT))
            {
                Debug.Log("Checking validitiy of AOE Request");
            }

            if (!IsRaisedByOwningConnection(evnt))
            {
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOT))
                {
                    Debug.Log("AOE request is not valid");
                }

                return false;
            }

            // The vector from origin to impact serves as the ray's direction, and its magnitude
            // serves as the ray length. Only blockers within that span reject the request.
            impactDirection = evnt.Position - evnt.OriginPosition;

            if (Physics.Raycast(evnt.OriginPosition, impactDirection, out RaycastHit hit, impactDirection.magnitude, worldCollisionMask))
            {
                if (hit.collider != null)
                {
                    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOT))
                    {
                        Debug.Log("AOE request is not valid");
                    }

                    return false;
                }
            }

            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOT))
            {
                Debug.Log("AOE Request is valid");
            }

            return true;
        }

        private bool IsRaisedByOwningConnection(AoERequestEvent evnt)
        {
            // A null RaisedBy marks a request raised on the host itself, which is accepted without
            // an ownership check.
            if (evnt.RaisedBy == null)
            {
                return true;
            }

            foreach (NetworkPlayerObject player in NetworkPlayerObjectRegistry.AllPlayers)
            {
                // The sending connection must own the tank whose player id the request names. A
                // request that names another connection's player is rejected.
                if (player.connection == evnt.RaisedBy && player.tankBehaviour != null && player.tankBehaviour.Player == (Players) evnt.PlayerID)
                {
                    return true;
                }
            }

            return false;
        }

        public override void OnEvent(AoERequestEvent evnt)
        {
            if (!initialized)
            {
                Initialize();
            }
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOT))
            {
                Debug.Log("<Color=Blue> OnEvent AoERequestEvent<Color>");
            }

            if (!RequestIsValid(evnt))
            {
                return;
            }

            if (ObjectPoolManager.GetPool(evnt.PoolName, out ObjectPool pool))
            {
                // Hit points and impact radius come from the host's pooled prefab, not from the
                // request. An unknown pool name, or a prefab without BaseShot, ends the request
                // with no area spawned.
                BaseShot shot = pool.Prefab.GetComponent<BaseShot>();

                if (shot == null)
                {
                    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOT))
                    {
                        Debug.Log("Shot is null");
                    }

                    return;
                }

                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOT))
                {
                    Debug.Log("<Color=Blue> OnEvent AoeRequestEvent - Trigger Area of effect</Color>");
                }

                DamageManager.Instance.SpawnAreaOfEffect(evnt.Position, evnt.WeaponID, shot.HitPoints,
                    (Players) evnt.PlayerID, Damage.DamageType.HITPOINT, evnt.DealDamageToAttacker, shot.ImpactRadius, false, evnt.Frame);
            }
        }
    }
}
