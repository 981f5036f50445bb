/*
 * Spawns towers from editor-placed records and periodically links pairs of them with connection
 * objects. In play mode Start spawns one ElectricTower per record, and SetUpTowers builds
 * candidate pairs within minDistanceToConnect according to executionMethod. ConnectTowers then
 * loops on the host or offline: it picks pairs, lights both towers, spawns an ElectricConnection,
 * waits out its lifetime, clears, and waits connectionRate. On networked hosts OnStartConnection
 * and OnStopConnection carry the first tower's position as id, and the FromEvent methods repeat
 * the same seeded selection on peers. In the editor the static actions announce creation and
 * destruction, while Update and the gizmos draw tower meshes and candidate lines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bolt;



[ExecuteInEditMode]
public class ElectricTowerManager : Saveable_Entity {
	[SerializeField] private IntVariable rngSeed;
	/// <summary>
	/// Position of the first tower record, used to tag network events; the FromEvent handlers
	/// ignore ids that are not this manager's.
	/// </summary>
	Vector3 id = Vector3.zero;
	public System.Action<Vector3> OnStartConnection;
	public System.Action<Vector3> OnStopConnection;
	[Header("Connection Prefab")]
	[SerializeField] private ElectricConnection electricConnectionPrefab;
	/// <summary>
	/// Runtime towers; Connection indices point into this list.
	/// </summary>
	List<ElectricTower> electricTowers = new List<ElectricTower>();
	[HideInInspector]
	public List<ElectricTowerObject> electricTowerObjects = new List<ElectricTowerObject> ();

	public enum Method
    {
		SERIES = 0,
		SERIESRANDOM = 1,
		RANDOM = 2,
    }

	[Header("Connection")]
	[SerializeField] float minDistanceToConnect = 15;
	[HideInInspector]
	public float anticipationTime = 1.5f;
	[HideInInspector]
	public float connectionTime = 4;
	[HideInInspector]
	public float connectionRate = 2;
	[HideInInspector]
	public int maxNumberOfConnectionsAtATime = 1;
	[HideInInspector]
	public bool connectEveryOtherTower = false;

	[HideInInspector]
	public float startDelay = 0;

	/// <summary>
	/// A candidate pair, stored as indices into electricTowers.
	/// </summary>
	private struct Connection
	{
		public int tower1;
		public int tower2;
		public bool active;
        public Connection(int tower1, int tower2, bool active = false)
        {
            this.tower1 = tower1;
            this.tower2 = tower2;
            this.active = active;
        }
    }

	/// <summary>
	/// All candidate pairs, built once by SetUpTowers.
	/// </summary>
	List<Connection> towerConnections = new List<Connection>();
	/// <summary>
	/// Per-cycle copy of towerConnections that the random draws remove from.
	/// </summary>
	List<Connection> tempConnections;
	/// <summary>
	/// Starting indices into towerConnections for SERIES, built in ConnectTowers and shifted by one
	/// each cycle.
	/// </summary>
	List<int> currentConnections;

	[SerializeField] private LayerMask collisionMask = ~0;

	[HideInInspector]
	public Method executionMethod = Method.RANDOM;

	/// <summary>
	/// Pairs lit in the current cycle; the clear methods switch their towers off.
	/// </summary>
	List<Connection> activeConnections = new List<Connection>();

	[Header("Materials / Meshes / Prefabs")]
	[SerializeField] private Material meshMaterial;
	[SerializeField] private Mesh nodeMesh;
	[SerializeField] private GameObject nodePrefab;


	bool created = false;
	void Start()
    {
		// Under ExecuteInEditMode, Start also runs in the editor, where it only announces the
		// manager once through OnManagerCreated.
		if (!Application.isPlaying)
        {
			if (!created)
            {
				created = true;
				OnManagerCreated?.Invoke(this);
			}
			return;
        }

		// Requires at least one tower record.
		id = electricTowerObjects[0].position;
		// Instantiate copies the seed asset, so the increments below change only this manager's
		// copy.
		rngSeed = Instantiate(rngSeed);

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.HAZARD))
			Debug.Log("<color=blue>Electric Tower Start!</color>");

		// Each tower is spawned half a unit below its stored position, with its stored rotation,
		// as a child of the manager.
		for (int i = 0; i < electricTowerObjects.Count; i++)
		{
			// Spawn nodes
			var electricTower = Instantiate(nodePrefab, electricTowerObjects[i].position - Vector3.up / 2, electricTowerObjects[i].rotation, transform).GetComponent<ElectricTower>();

			electricTower.Initialize();
			electricTowers.Add(electricTower);
		}

		SetUpTowers();

		// Start connecting process
		StartCoroutine(ConnectTowers());
	}

	static public System.Action<ElectricTowerManager> OnManagerCreated;
	static public System.Action<ElectricTowerManager> OnManagerDestroyed;

	private void OnDestroy()
	{
		if (!Application.isPlaying)
			OnManagerDestroyed?.Invoke(this);
    }

    public override void Init()
    {
        // Without a network session the towers are taken from existing children instead of being
        // spawned; every child must carry an ElectricTower.
        if (!BoltNetwork.IsRunning)
        {
			initialized = true;
			// Spawn nodes
			foreach (Transform t in transform)
			{
				var electricTower = t.GetComponent<ElectricTower>();

				electricTower.Initialize();
				electricTowers.Add(electricTower);
			}

			SetUpTowers();
		}
    }

    void SetUpTowers()
	{
		switch (executionMethod)
		{
			case Method.SERIES:
			case Method.SERIESRANDOM:
				for (int i = 0; i < electricTowers.Count; i++)
				{
					// Series pairs each tower with the next and wraps the last back to the first:
					// four towers give (0,1), (1,2), (2,3), (3,0), minus any pair that is too far
					// apart.
					var nextTower = (i + 1) % electricTowers.Count;
					var tower1Position = electricTowers[i].GetEmissionPoint;
					var tower2Position = electricTowers[nextTower].GetEmissionPoint;


					Vector3 direction = tower2Position - tower1Position;
					if (direction.magnitude > minDistanceToConnect)
						continue;

					// With connectEveryOtherTower only even i start a pair, so four towers give
					// (0,1) and (2,3), and five also give (4,0).
					if (!connectEveryOtherTower)
						towerConnections.Add(new Connection(i, nextTower));
					else if (connectEveryOtherTower && i % 2 == 0)
                    {
						towerConnections.Add(new Connection(i, nextTower));
						if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.HAZARD))
							Debug.Log("Tower (i / next): " + i + " / " + nextTower);
					}

				}
				break;
			case Method.RANDOM:
				// Each unordered pair appears once: j starts at i and the i == j case is skipped,
				// so four towers in range give six pairs.
				for (int i = 0; i < electricTowers.Count; i++)
					for (int j = i; j < electricTowers.Count; j++)
					{
						if (i == j)
							continue;

						var tower1Position = electricTowers[i].GetEmissionPoint;
						var tower2Position = electricTowers[j].GetEmissionPoint;

						Vector3 direction = tower2Position - tower1Position;
						if (direction.magnitude > minDistanceToConnect)
							continue;

						towerConnections.Add(new Connection(i, j));
					}
				break;

		}
	}

	IEnumerator ConnectTowers()
	{
		currentConnections = new List<int>();
		// Spreads the SERIES starting indices evenly. 6 pairs at 2 at a time give increment 3 and
		// starts 0 and 3. 6 pairs at 4 at a time give increment 1.5, rounded to 2, and starts 0,
		// 2, 4; the fourth start, 6, stops the loop.
		float increment = towerConnections.Count / (float)(maxNumberOfConnectionsAtATime);
		for (int i = 0; i < (Mathf.RoundToInt(towerConnections.Count / increment)); i++)
		{
			if ((i * Mathf.RoundToInt(increment)) >= towerConnections.Count)
				break;
			if (connectEveryOtherTower && (i % 2 == 0))
				currentConnections.Add(i * Mathf.RoundToInt(increment));
			else
				currentConnections.Add(i * Mathf.RoundToInt(increment));
		}

		if (BoltNetwork.IsRunning)
		{

			// The same network start wait as the ring emitter: 2 seconds, shortened on clients by
			// half of Server.PingNetwork.
			float delay = 0;
			if (BoltNetwork.IsClient)
			{
				delay = BoltNetwork.Server.PingNetwork / 2;
			}
			if (BoltNetwork.IsClient)
			{
				yield return new WaitForSeconds(Mathf.Abs(2 - delay));
			}
			else
			{
				yield return new WaitForSeconds(2);
			}
		}

		yield return new WaitForSeconds(startDelay);

		// Only the host, or an offline game, drives the cycle; clients follow through the event handlers.
		while (Application.isPlaying && (BoltNetwork.IsServer || !BoltNetwork.IsRunning))
		{
			if (BoltNetwork.IsServer && !BoltNetwork.IsSinglePlayer)
				OnStartConnection.Invoke(id);

			// A fresh copy each cycle, so pairs removed by the last cycle's draws are available
			// again.
			tempConnections = new List<Connection>(towerConnections);

			switch (executionMethod)
			{
				case Method.RANDOM:

					for (int i = 0; i < maxNumberOfConnectionsAtATime && tempConnections.Count > 0; i++)
					{
							// The seed is applied before each draw, so every draw follows the
							// seed sequence. The handler below does the same draws, which is what
							// keeps host and clients matched.
							Random.InitState(rngSeed.Variable);
							rngSeed.Variable++;
						CreateConnection(Random.Range(0, tempConnections.Count), true);
					}

					break;
				case Method.SERIES:
					// These indices refer to positions in towerConnections, so pairs are not
					// removed from the copy, because removal would shift them.
					for (int i = 0; i < currentConnections.Count; i++)
					{
						CreateConnection(currentConnections[i], false);
					}

					// Advances each start by one; with 6 pairs, starts 0 and 3 become 1 and 4.
					IncreaseCurrentConnections();
					break;
				case Method.SERIESRANDOM:
					// Same draws as RANDOM; only the candidate pairs differ, since SetUpTowers
					// built neighbour pairs for this method.
					for (int i = 0; i < maxNumberOfConnectionsAtATime && tempConnections.Count > 0; i++)
					{
						Random.InitState(rngSeed.Variable);
						rngSeed.Variable++;
						CreateConnection(Random.Range(0, tempConnections.Count), true);
					}
					break;
			}
			
			// The two waits add up to the lifetime handed to each connection. The defaults give
			// 1.5 + 4 s lit, then 2 s idle, a 7.5 s cycle.
			yield return new WaitForSeconds(anticipationTime);

			yield return new WaitForSeconds(connectionTime);

			ClearActiveConnections();
			yield return new WaitForSeconds(connectionRate);
		}
	}

	private void CreateConnection(int index, bool remove = true)
	{
		// index addresses tempConnections, not towerConnections; the two match only while nothing
		// has been removed, as in SERIES.
		var tempConnection = tempConnections[index];
		// Removing the drawn pair keeps later draws in the same cycle from picking it again; the
		// draw loops stop once the copy is empty.
		if (remove)
			tempConnections.Remove(tempConnection);

		electricTowers[tempConnection.tower1].SetActive(true);
		electricTowers[tempConnection.tower2].SetActive(true);
		activeConnections.Add(tempConnection);

		// Create a connection
		var connection = Instantiate(electricConnectionPrefab, transform.parent);
		// The connection object is a sibling of the manager and receives both times and both
		// emission points.
		connection.Initialize(anticipationTime, connectionTime, electricTowers[tempConnection.tower1].GetEmissionPoint, electricTowers[tempConnection.tower2].GetEmissionPoint);
	}

	public void CreateConnectionFromEvent(Vector3 id)
	{
		if (this.id != id)
			return;

		// Repeats one cycle's selection on a peer that received OnStartConnection; SERIES relies
		// on currentConnections, which ConnectTowers fills before its loop.
		tempConnections = new List<Connection>(towerConnections);
		switch (executionMethod)
		{
			case Method.RANDOM:

				for (int i = 0; i < maxNumberOfConnectionsAtATime && tempConnections.Count > 0; i++)
				{
					Random.InitState(rngSeed.Variable);
					rngSeed.Variable++;
					CreateConnection(Random.Range(0, tempConnections.Count), true);
				}

				break;
			case Method.SERIES:
				for (int i = 0; i < currentConnections.Count; i++)
				{
					CreateConnection(currentConnections[i], false);
				}

				IncreaseCurrentConnections();
				break;
			case Method.SERIESRANDOM:
				for (int i = 0; i < maxNumberOfConnectionsAtATime && tempConnections.Count > 0; i++)
				{
					Random.InitState(rngSeed.Variable);
					rngSeed.Variable++;
					CreateConnection(Random.Range(0, tempConnections.Count), true);
				}
				break;
		}
	}

	private void IncreaseCurrentConnections()
	{
		for (int i = 0; i < currentConnections.Count; i++)
		{
			// Wraps modulo the candidate count; with 6 pairs, start 5 becomes 0.
			currentConnections[i] = (currentConnections[i] + 1) % (towerConnections.Count);
		}
	}

	private void ClearActiveConnections()
	{
		foreach (var con in activeConnections)
		{
			// A tower shared by two lit pairs receives SetActive(false) once per pair.
			electricTowers[con.tower1].SetActive(false);
			electricTowers[con.tower2].SetActive(false);
		}

		activeConnections.Clear();

		// Only a networked host reports the clear; peers clear through
		// ClearActiveConnectionsFromEvent.
		if (BoltNetwork.IsServer && !BoltNetwork.IsSinglePlayer)
			OnStopConnection.Invoke(id);
    }

    /// <summary>
    /// Peer side of ClearActiveConnections: it switches off the same towers without raising
    /// OnStopConnection again.
    /// </summary>
    public void ClearActiveConnectionsFromEvent(Vector3 id)
    {
		if (id != this.id)
			return;

		foreach (var con in activeConnections)
		{
			electricTowers[con.tower1].SetActive(false);
			electricTowers[con.tower2].SetActive(false);
		}

		activeConnections.Clear();
	}

	void Update()
	{
		// Runs in the editor as well, drawing each placed tower's mesh every frame on the
		// InvisibleForCamera layer.
		for (int i = 0; i < electricTowerObjects.Count; i++)
		{
			// Records whose rotation is all zeros are skipped; the ElectricTowerObject constructor
			// sets identity instead.
			if (electricTowerObjects[i].rotation != new Quaternion(0, 0, 0, 0))
			{
				var rotation = electricTowerObjects[i].rotation;
				Vector3 trans = electricTowerObjects[i].position;
				Quaternion rot = electricTowerObjects[i].rotation;
				Graphics.DrawMesh(nodeMesh, trans, rot, meshMaterial, LayerMask.NameToLayer("InvisibleForCamera"));
			}
		}
	}

	void OnDrawGizmos()
	{
        // Gizmos show the candidate pairs using the same distance test as SetUpTowers, but
        // measured between stored positions rather than emission points.
        if (connectEveryOtherTower)
        {
			EveryOtherGizmo();
			return;
        }
		EveryGizmo();
	}
	void EveryGizmo()
    {
		switch (executionMethod)
		{
			case Method.SERIES:

				for (int i = 0; i < electricTowerObjects.Count; i++)
				{
					var nextTower = (i + 1) % electricTowerObjects.Count;
					var tower1Position = electricTowerObjects[i].position;
					var tower2Position = electricTowerObjects[nextTower].position;


					Vector3 direction = tower2Position - tower1Position;
					if (direction.magnitude > minDistanceToConnect)
						continue;

					Gizmos.color = Color.cyan;
					Gizmos.DrawLine(tower1Position, tower2Position);
				}

				break;
			case Method.RANDOM:
				for (int i = 0; i < electricTowerObjects.Count; i++)
					for (int j = i; j < electricTowerObjects.Count; j++)
					{
						if (i == j)
							continue;

						var tower1Position = electricTowerObjects[i].position;
						var tower2Position = electricTowerObjects[j].position;

						Vector3 direction = tower2Position - tower1Position;
						if (direction.magnitude > minDistanceToConnect)
							continue;

						Gizmos.color = Color.cyan;
						Gizmos.DrawLine(tower1Position, tower2Position);
					}
				break;
		}
	}
	void EveryOtherGizmo()
	{
		switch (executionMethod)
		{
			case Method.SERIES:
				for (int i = 0; i < electricTowerObjects.Count; i++)
				{
					// Mirrors connectEveryOtherTower: only even indices start a line, which is
					// drawn half a unit above the stored positions.
					if (i % 2 != 0)
						continue;
					var nextTower = (i + 1) % electricTowerObjects.Count;
					var tower1Position = electricTowerObjects[i].position + Vector3.up / 2;
					var tower2Position = electricTowerObjects[nextTower].position + Vector3.up / 2;

					Vector3 direction = tower2Position - tower1Position;
					if (direction.magnitude > minDistanceToConnect)
						continue;

					Gizmos.color = Color.cyan;
					Gizmos.DrawLine(tower1Position, tower2Position);
				}

				break;
			case Method.RANDOM:
				for (int i = 0; i < electricTowerObjects.Count; i++)
					for (int j = i; j < electricTowerObjects.Count; j++)
					{
						if (i == j)
							continue;

						var tower1Position = electricTowerObjects[i].position + Vector3.up / 2;
						var tower2Position = electricTowerObjects[j].position + Vector3.up / 2;

						Vector3 direction = tower2Position - tower1Position;
						if (direction.magnitude > minDistanceToConnect)
							continue;

						Gizmos.color = Color.cyan;
						Gizmos.DrawLine(tower1Position, tower2Position);
					}
				break;
		}
	}
}
