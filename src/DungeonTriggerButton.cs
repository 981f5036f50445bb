using UnityEngine;
using System.Collections.Generic;
using Bolt;


    /// <summary>
    /// Pressure plate that activates its connected hazards while a Player-layer collider is on it
    /// and deactivates them when the last one leaves.
    /// </summary>
    public class DungeonTriggerButton : Saveable_Entity
	{
        [SerializeField]
        private Transform visual;

        /// <summary>
        /// Saved form of connection. Hazards are found again by exact world position, since
        /// references are not saved.
        /// </summary>
        public List<Vector3> positions = new List<Vector3>();

        [SerializeField]
        private LayermaskVariable ableToActivate;
        [SerializeField]
        private List<Saveable_Entity> connection = new List<Saveable_Entity>();

        private Vector3 originPos;
        private List<Collider> playersOnPlate = new List<Collider>();

        private void Start()
        {
            originPos = visual.transform.position;
            if (positions != null && positions.Count > 0)
                Init();
        }

        public override void Init()
        {
            // Let's get every entity in the level and save hazards that are in the provided list of positions with similar transform
            connection = new List<Saveable_Entity>();
            // Any match whose entity has no LevelEntity on itself or a parent leaves null here,
            // and reading Type would then throw.
            Saveable_Entity[] entities = FindObjectsOfType<Saveable_Entity>();
            LevelEntity[] levelEntities = new LevelEntity[entities.Length];
            for (int i = 0; i < entities.Length; i++)
            {
                var levelEntity = entities[i].GetComponent<LevelEntity>();
                if(levelEntity == null)
                    levelEntity = entities[i].GetComponentInParent<LevelEntity>();
                levelEntities[i] = levelEntity;
            }
            for (int i = 0; i < entities.Length; i++)
            {
                for (int j = 0; j < positions.Count; j++)
                {
                    // Exact Vector3 equality, so a hazard that moved by any amount is no longer
                    // linked.
                    if (entities[i].transform.position == positions[j] && levelEntities[i].Type == ObjectType.HAZARD)
                    {
                        connection.Add(entities[i]);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs before saving and turns the live links into positions that Init can resolve after
        /// loading.
        /// </summary>
        public override void ReadyFields()
        {
            // copy all the positions of the connection list to positions list
            positions = new List<Vector3>();
            for (int i = 0; i < connection.Count; i++)
            {
                positions.Add(connection[i].transform.position);
            }
        }

        private void InitHazard()
        {
            if (connection != null)
            {
                foreach (Saveable_Entity entity in connection)
                {
                    entity.Activate();
                }
            }
        }

        private void DeactivateHazard()
        {
            if (connection != null)
            {
                foreach (Saveable_Entity entity in connection)
                {
                    entity.Deactivate();
                }
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
            {
                // Each enter acts at once. The hazards switch off only when the last player
                // leaves.
                playersOnPlate.Add(other);
                ButtonDown();
                InitHazard();
            }

        }

        private void OnTriggerExit(Collider other)
        {
            if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
            {
                playersOnPlate.Remove(other);
                // A tank killed on the plate is switched off and sends no exit, so only active ones count.
                playersOnPlate.RemoveAll(player => player == null || !player.gameObject.activeInHierarchy);
                if (playersOnPlate.Count > 0)
                    return;
                ButtonUp();
                DeactivateHazard();
            }
        }

        private void ButtonDown()
        {
            visual.position = originPos - new Vector3(0, 0.3f, 0);
        }

        private void ButtonUp()
        {
            visual.position = originPos;
        }
}
