/*
 * Syncs a hazard spawner's pooled objects from the sender to clients. The spawner's onSpawn sends
 * a reliable instantiate event. Its onUpdate packs active flags, 2D positions and 3D rotations
 * into three byte-array tokens, which are sent unreliably with the pool count. Both events carry
 * the spawner's transform position as the ID, and receivers ignore any event whose ID differs from
 * the position they stored in Start. On receipt the bytes are unpacked into bools, Vector2s and
 * Vector3s. These are handed to the spawner with errorMargin and teleportThreshold.
 */
using Bolt;
using System;
using UnityEngine;

[RequireComponent(typeof(HazardSpawner))]
public class Network_HazardSpawner : GlobalEventListener
{
    [SerializeField] float updateInterval = 1f;
    [SerializeField] float errorMargin = 0.2f;
    [SerializeField] float teleportThreshold = 2f;

    HazardSpawner spawner;
    Vector3 id;
    float timer;

    #region Bolt

    public override void OnEvent(HazardSpawnerInstantiateEvent evnt)
    {
        if (evnt.ID != id)
            return;

        spawner.SpawnFromEvent();
    }

    public override void OnEvent(HazardSpawnerUpdateEvent evnt)
    {
        if (evnt.ID != id)
            return;

        #region Receive
        ProtocolTokens.ByteArrayToken activeObjToken = (ProtocolTokens.ByteArrayToken)evnt.BoolToken;
        ProtocolTokens.ByteArrayToken posToken = (ProtocolTokens.ByteArrayToken)evnt.Vector2Token;
        ProtocolTokens.ByteArrayToken rotToken = (ProtocolTokens.ByteArrayToken)evnt.Vector3Token;

        if (activeObjToken == null || activeObjToken.array == null ||
            posToken == null || posToken.array == null ||
            rotToken == null || rotToken.array == null)
            return;

        // The object count is limited by every buffer so the reads below stay in range, since
        // positions take 8 bytes per object and rotations 12, e.g. ObjectCount 5 with a 32-byte
        // position token yields 4.
        int objectCount = Mathf.Max(0, Mathf.Min(evnt.ObjectCount, activeObjToken.array.Length, posToken.array.Length / 8, rotToken.array.Length / 12));

        bool[] activeObjects = new bool[objectCount];
        float[] objPositions = new float[objectCount * 2];
        float[] objRotations = new float[objectCount * 3];
        #endregion

        #region Individual Transform
        for (int i = 0; i < objectCount; i++)
        {
            //Individual check for active state
            activeObjects[i] = BitConverter.ToBoolean(activeObjToken.array, i * 1);
        }

        // Each float takes 4 bytes, so index i reads bytes i*4 to i*4+3. The result is a flat
        // x,y,x,y… list.
        for (int i = 0; i < objPositions.Length; i++)
        {
            //Reassemble float from byte
            objPositions[i] = BitConverter.ToSingle(posToken.array, i * 4);
        }

        for (int i = 0; i < objRotations.Length; i++)
        {
            //Reassemble float from byte
            objRotations[i] = BitConverter.ToSingle(rotToken.array, i * 4);
        }
        #endregion

        #region Update
        Vector2[] _objPositions = new Vector2[objectCount];
        Vector3[] _objRotations = new Vector3[objectCount];

        int p = 0; // Counter for vec 2
        int r = 0; // Counter for vec 3
        // Inside the loop, ++p reads the next slot within the same expression because C# evaluates
        // arguments left to right.
        for (int i = 0; i < _objPositions.Length; i++)
        {
            //Reassemble Vector2
            _objPositions[i] = new Vector2(objPositions[p], objPositions[++p]);
            // Steps past the y component to the next pair, so for i = 1 the pair is read from
            // indices 2 and 3.
            p++;

            //Reassemble Vector3
            _objRotations[i] = new Vector3(objRotations[r], objRotations[++r], objRotations[++r]);
            // The rotation triple reads r, r+1 and r+2, and this step moves to the next triple.
            r++;
        }

        spawner.UpdateSpawnedObjects(activeObjects, _objPositions, _objRotations, objectCount, errorMargin, teleportThreshold);
        #endregion
    }

    #endregion

    #region Unity
    void Start()
    {
        spawner = GetComponent<HazardSpawner>();
        spawner.onSpawn += TriggerSpawnEvent;
        spawner.onUpdate += TriggerUpdateEvent;
        
        // Receivers compare against this Start-time copy, while the send methods read
        // transform.position at send time.
        id = transform.position;
    }

    private void OnDestroy()
    {
        if (spawner != null)
        {
            spawner.onSpawn -= TriggerSpawnEvent;
            spawner.onUpdate -= TriggerUpdateEvent;
        }
    }
    #endregion

    void TriggerSpawnEvent()
    {
        HazardSpawnerInstantiateEvent evnt = HazardSpawnerInstantiateEvent.Create(GlobalTargets.OnlyClients, ReliabilityModes.ReliableOrdered);

        evnt.ID = transform.position;
        evnt.Send();
    }

    void TriggerUpdateEvent()
    {
        bool[] obj = spawner.GetActiveObjects();
        // Any empty array aborts the whole update, so no partial event is sent.
        if (obj.Length == 0)
            return;

        byte[] objByte = new byte[obj.Length];
        // Flags take one byte per bool, while the position and rotation buffers below need 4 bytes
        // per float.
        Buffer.BlockCopy(obj, 0, objByte, 0, objByte.Length);

        ProtocolTokens.ByteArrayToken objToken = new ProtocolTokens.ByteArrayToken();
        objToken.count = obj.Length;
        objToken.array = objByte;

        float[] pos = spawner.GetActiveObjectPositions();
        if (pos.Length == 0)
            return;

        byte[] posByte = new byte[pos.Length * 4];
        Buffer.BlockCopy(pos, 0, posByte, 0, posByte.Length);

        ProtocolTokens.ByteArrayToken posToken = new ProtocolTokens.ByteArrayToken();
        posToken.count = posByte.Length;
        posToken.array = posByte;

        float[] rot = spawner.GetActiveObjectRotations();
        if (rot.Length == 0)
            return;

        byte[] rotByte = new byte[rot.Length * 4];
        Buffer.BlockCopy(rot, 0, rotByte, 0, rotByte.Length);

        ProtocolTokens.ByteArrayToken rotToken = new ProtocolTokens.ByteArrayToken();
        rotToken.count = rotByte.Length;
        rotToken.array = rotByte;

        HazardSpawnerUpdateEvent evnt = HazardSpawnerUpdateEvent.Create(GlobalTargets.OnlyClients, ReliabilityModes.Unreliable);

        evnt.BoolToken = objToken;
        evnt.Vector2Token = posToken;
        evnt.Vector3Token = rotToken;
        // ObjectCount is the pool count, not an array length, and receivers clamp it against the
        // buffer sizes.
        evnt.ObjectCount = spawner.PoolCount;

        evnt.ID = transform.position;
        evnt.Send();
    }
}
