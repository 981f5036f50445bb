/*
 * Serializable level description holding the game mode, saved per-object info, object IDs, theme
 * and scene lighting, with colors passed through ColorConverter for JSON. InitLevel matches each
 * saved object ID against level-specific and shared LevelEntity prefabs. SpawnLevel then
 * instantiates them under a parent and loads each one with the ObjectInfo at the same index. In a
 * networked, non-single-player Bolt session, the server spawns prefabs that have a BoltEntity over
 * the network while clients only queue their info; other prefabs are instantiated locally. Static
 * blockers also get a copy registered with PhysicsMirror.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
using System.Collections.Generic;
using System;

[System.Serializable]
public class LevelData
{
    public GameModeState gameMode;

    /// <summary>
    /// Counter sent in each server-spawned Bolt entity's loading token; it goes up once per such
    /// entity.
    /// </summary>
    [JsonIgnore]
    private int boltEntityIndex = 0;

    /// <summary>
    /// objectInfo[i] is paired with the i-th spawned prefab, so it must line up with the prefabs
    /// InitLevel finds for objectsDataID.
    /// </summary>
    public List<ObjectInfo> objectInfo = new List<ObjectInfo>();
    public List<string> levelPaths = new List<string>();
    public List<string> objectsDataID = new List<string>();

    /// <summary>
    /// Prefabs found for objectsDataID, in match order; kept out of JSON.
    /// </summary>
    [JsonIgnore]
    private List<GameObject> objectsToSpawn = new List<GameObject>();

    public string Theme { get; set; }

    [JsonConverter(typeof(ColorConverter))]
    public Color SceneAmbientColor { get; set; }

    [JsonConverter(typeof(ColorConverter))]
    public Color SceneFogColor { get; set; }

    public bool UseFog { get; set; }
    public float FogStart { get; set; }
    public float FogEnd { get; set; }

    public LevelData()
    {
        objectInfo.Clear();
        levelPaths.Clear();
        objectsDataID.Clear();
    }

    public GameModeState GetGameMode()
    {
        return gameMode;
    }

    /// <summary>
    /// Each ID takes the first match in lvlEntity and, separately, the first match in common, and
    /// null entries are skipped. An ID found in both lists adds two prefabs and an ID found in
    /// neither adds none, which shifts the pairing with objectInfo. Example: IDs [a, b] with a only
    /// in lvlEntity and b only in common give prefabs [a, b], loaded with objectInfo[0] and
    /// objectInfo[1].
    /// </summary>
    public void InitLevel(List<LevelEntity> lvlEntity, List<LevelEntity> common, Transform parent)
    {
        // Not very optimized
        for (int i = 0; i < objectsDataID.Count; i++)
        {
            for (int j = 0; j < lvlEntity.Count; j++)
            {
                if (lvlEntity[j] != null)
                {
                    if (lvlEntity[j].ObjectID == objectsDataID[i])
                    {
                        objectsToSpawn.Add(lvlEntity[j].gameObject);
                        break;
                    }
                }
            }

            for (int x = 0; x < common.Count; x++)
            {
                if (common[x] != null)
                {
                    if (common[x].ObjectID == objectsDataID[i])
                    {
                        objectsToSpawn.Add(common[x].gameObject);
                        break;
                    }
                }
            }
        }

        SpawnLevel(parent);
    }

    private void SpawnLevel(Transform parent)
    {
        TanknarokProfiler.BeginSample("Spawn Level");
        int len = objectsToSpawn.Count;
        for (int i = 0; i < len; i++)
        {
            Saveable_Entity objectSaveable = objectsToSpawn[i].GetComponent<Saveable_Entity>();

            // Networked multiplayer: only prefabs with a BoltEntity go through Bolt; the rest
            // become plain local instances.
            if (BoltNetwork.IsRunning && !BoltNetwork.IsSinglePlayer)
            {
                if (objectsToSpawn[i].GetComponent<BoltEntity>() != null)
                {
                    SpawnBoltEntity(i, parent);
                }
                else
                {
                    SpawnGameObject(i, parent);
                }
            }
            else
            {

                // Offline or single player: instantiated directly, without the ArgumentException
                // handling that SpawnGameObject adds.
                GameObject obj = UnityEngine.Object.Instantiate(objectsToSpawn[i], parent);
                LoadLevelEntity(objectInfo[i], obj);
            }
        }
        SetLightingSettings();
        TanknarokProfiler.EndSample();
    }

    private void SpawnBoltEntity(int index, Transform parent)
    {
        // Only the server instantiates networked objects; the token carries the running index and
        // the saved scale.
        if (BoltNetwork.IsServer)
        {
            ProtocolTokens.LoadingObjectInfo objectInfo = new ProtocolTokens.LoadingObjectInfo();
            objectInfo.index = boltEntityIndex;
            objectInfo.xScale = this.objectInfo[index].Scale.x;
            objectInfo.yScale = this.objectInfo[index].Scale.y;
            objectInfo.zScale = this.objectInfo[index].Scale.z;

            boltEntityIndex++;

            BoltEntity be = BoltNetwork.Instantiate(objectsToSpawn[index], objectInfo, this.objectInfo[index].Position,
            new Quaternion(this.objectInfo[index].Rotation.x,
                            this.objectInfo[index].Rotation.y,
                            this.objectInfo[index].Rotation.z, 0));
            // The server takes control of each entity it spawns, then parents it and loads its
            // saved settings like a local object.
            be.TakeControl();
            be.transform.parent = parent;
            LoadLevelEntity(this.objectInfo[index], be.gameObject);
        }
        else
        {
            //Store in hashmap to access in Attached
            BoltEntityLoadingCallbacks.AddObjectInfo(this.objectInfo[index]);
        }
    }

    private void SpawnGameObject(int index, Transform parent)
    {
        // If Load rejects the saved data with an ArgumentException, the error is logged when
        // general logging is on and the instance is destroyed instead of being left in the level.
        GameObject objectInstance = UnityEngine.Object.Instantiate(objectsToSpawn[index],parent);
        try
        {
            LoadLevelEntity(objectInfo[index], objectInstance);

        }
        catch (ArgumentException)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
                Debug.LogError("Prefabsettings were not saved correctly. Try saving level again.");
            UnityEngine.Object.Destroy(objectInstance);
        }
    }

    /// <summary>
    /// Loads the saved settings into the instance's LevelEntity and returns Load's result, so the
    /// instance must have a LevelEntity. For static blockers a second copy at the same position and
    /// rotation is handed to PhysicsMirror.
    /// </summary>
    private bool LoadLevelEntity(ObjectInfo objectInfo, GameObject entity)
    {
        bool loaded;
        LevelEntity levelEntity = entity.GetComponent<LevelEntity>();
        loaded = levelEntity.Load(objectInfo, entity.gameObject.name);
        if (levelEntity.Type == ObjectType.STATIC_BLOCKER)
        {
            TanknarokProfiler.BeginSample("Physics Mirror Instantiate");
            PhysicsMirror.AddBlocker(UnityEngine.Object.Instantiate(levelEntity.gameObject, levelEntity.transform.position, levelEntity.transform.rotation));
            TanknarokProfiler.EndSample();
        }
        return loaded;
    }

    /// <summary>
    /// Copies the current RenderSettings ambient and fog values into the properties so they are
    /// stored with the level.
    /// </summary>
    public void GetLightingSettings()
    {
        SceneAmbientColor = RenderSettings.ambientLight;
        SceneFogColor = RenderSettings.fogColor;
        UseFog = RenderSettings.fog;
        FogStart = RenderSettings.fogStartDistance;
        FogEnd = RenderSettings.fogEndDistance;
    }
    /// <summary>
    /// Runs after all objects are spawned and restores only the ambient color; the fog values are
    /// stored but not applied here.
    /// </summary>
    private void SetLightingSettings() {

        RenderSettings.ambientLight = SceneAmbientColor;
    }
}
