/*
 * Restores saved state onto networked entities once a level has loaded. Entity behaviours register
 * each spawned object with the index of its saved record, and saved records arrive separately
 * through AddObjectInfo, so spawnedObjects and indexList are parallel lists. LevelManager's
 * OnLoadNewScene empties the lists and its OnSceneLoaded starts the restore. Single-player
 * restores right away with a full Load; other modes wait about one second and load only objects
 * whose ObjectID matches, without the transform. Both paths finish by emptying the lists and
 * raising OnObjectsLoaded.
 */
using System;
using System.Collections.Generic;
using Bolt;
using UnityEngine;

/// <summary>
/// This class handles loading of some entity from the savegame. Needs to be attached on the NetworkCallback game object to work properly.
/// If this callback is not attached the saving/loading functionality doesnt work.
/// </summary>
public class BoltEntityLoadingCallbacks : GlobalEventListener
{
    /// <summary>
    /// The three static lists exist only after BoltStartDone has run while Bolt is a client.
    /// </summary>
    static List<GameObject> spawnedObjects;
    static List<ObjectInfo> objectInfos;
    /// <summary>
    /// indexList[i] is the position in objectInfos of the record for spawnedObjects[i]; an object
    /// added with index 3 loads objectInfos[3].
    /// </summary>
    static List<int> indexList;
    private LevelManager levelManager;
    public Action OnObjectsLoaded;

    public override void BoltStartDone()
    {
        if (BoltNetwork.IsRunning && BoltNetwork.IsClient)
        {
            spawnedObjects = new List<GameObject>();
            objectInfos = new List<ObjectInfo>();
            indexList = new List<int>();

            levelManager = FindObjectOfType<LevelManager>();
            // Clearing on OnLoadNewScene drops registrations from the previous scene before new
            // entities attach.
            levelManager.OnLoadNewScene += CleanLists;
            levelManager.OnSceneLoaded += LevelLoaded;
        }
    }

    public override bool PersistBetweenStartupAndShutdown()
    {
        return true;
    }

    /// <summary>
    /// Object and index are added together so both lists keep the same length; the index defaults
    /// to record 0.
    /// </summary>
    public static void AddSpawnedObject(GameObject gameObjectToAdd, int index = 0)
    {
        spawnedObjects.Add(gameObjectToAdd);
        indexList.Add(index);
    }

    public static void AddObjectInfo(ObjectInfo objectInfo)
    {
        objectInfos.Add(objectInfo);
    }

    public void CleanLists(Theme theme)
    {
        spawnedObjects.Clear();
        objectInfos.Clear();
        indexList.Clear();
    }

    private void LevelLoaded(Theme theme)
    {
        // Lobby scenes carry no saved entity state, so nothing is loaded and OnObjectsLoaded is
        // not raised.
        if (theme == Theme.MAINLOBBY || theme == Theme.WINLOBBY)
        {
            return;
        }

        if (BoltNetwork.IsRunning && BoltNetwork.IsSinglePlayer)
        {
            if (spawnedObjects.Count > 0)
            {
                for (int i = 0; i < spawnedObjects.Count; i++)
                {
                    // An object without a LevelEntity, or an index past the end of objectInfos, is
                    // logged and skipped, and the loop goes on with the next object.
                    try
                    {
                        spawnedObjects[i].GetComponent<LevelEntity>().Load(objectInfos[indexList[i]], spawnedObjects[i].name);
                    }
                    catch (Exception e) when (e is NullReferenceException || e is ArgumentOutOfRangeException)
                    {
                        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                        {
                            Debug.LogError("ObjectInfos is out of range at position: " + i + "! " + e.StackTrace);
                        }
                    }
                }
            }

            // Fresh lists replace the old ones.
            spawnedObjects = new List<GameObject>();
            objectInfos = new List<ObjectInfo>();
            indexList = new List<int>();

            // Listeners run after the lists are replaced, so they see empty lists.
            OnObjectsLoaded?.Invoke();
        }
        else
        {
            StartCoroutine(DelayedInit());
        }
    }

    private System.Collections.IEnumerator DelayedInit()
    {
        float ping = 0f;
        if (BoltNetwork.IsClient)
        {
            // Half the server ping approximates one-way latency.
            ping = BoltNetwork.Server.PingNetwork / 2f;
        }

        // The wait is one second minus the one-way latency; a PingNetwork of 0.2 gives ping 0.1
        // and a wait of 0.9 seconds.
        yield return new WaitForSeconds(Mathf.Abs(1f - ping));

        if (spawnedObjects.Count > 0)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            {
                Debug.Log("Number of Objects: " + spawnedObjects.Count + " / " + objectInfos.Count);
            }

            for (int i = 0; i < spawnedObjects.Count; i++)
            {
                try
                {
                    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                    {
                        Debug.Log("Loading Object -> Name: " + spawnedObjects[i].name + ", ID: " + objectInfos[indexList[i]].ObjectID);
                    }
                    // A record is applied only if its ObjectID matches the entity's; otherwise the
                    // object keeps its spawned state.
                    if (spawnedObjects[i].GetComponent<LevelEntity>().ObjectID == objectInfos[indexList[i]].ObjectID)
                    {
                        spawnedObjects[i].GetComponent<LevelEntity>().LoadWithoutTransform(objectInfos[indexList[i]], spawnedObjects[i].name);
                    }
                    else
                    {
                        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                        {
                            Debug.Log("Object IDs does not match. Loading Object->Name: " + spawnedObjects[i].name + ", ID: " + objectInfos[indexList[i]].ObjectID);
                        }
                    }
                }
                catch (ArgumentOutOfRangeException e)
                {
                    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                    {
                        Debug.LogError("ObjectInfos is out of range at position: " + i + "! " + e.StackTrace);
                    }
                }
            }
        }

        // Emptying the lists before OnObjectsLoaded means listeners see no leftover registrations.
        spawnedObjects.Clear();
        objectInfos.Clear();
        indexList.Clear();
        OnObjectsLoaded?.Invoke();
    }
}
