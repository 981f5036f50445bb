/*
 * Corrects a linear PingPongObstacle's progress on clients. The server sends its
 * LinearMovementTarget unreliably every updateInterval seconds, keyed by the object's x,z
 * position. Clients override their own value only when it differs by more than errorMargin.
 */
using Bolt;
using UnityEngine;

public class Network_MovingSawblade : GlobalEventListener
{
    [SerializeField] float errorMargin = 1f;
    [SerializeField] float updateInterval = 1f;

    PingPongObstacle obstacle;
    Vector2 id = Vector2.zero;
    float timer;

    private void Start()
    {
        if (obstacle == null)
        {
            obstacle = GetComponent<PingPongObstacle>();
        }
         
        id = new Vector2(transform.position.x, transform.position.z);
    }

    private void Update()
    {
        if (BoltNetwork.IsServer)
        {
            timer += Time.deltaTime;
            if(timer >= updateInterval)
            {
                // The timer resets to zero instead of subtracting the interval, so leftover frame
                // time is dropped.
                timer = 0f;
                TriggerUpdateEvent();
            }
        }
    }

    public override void OnEvent(MovingSawbladeUpdateEvent evnt)
    {
        // The ID packs world x and z, so the event's ID.y holds z.
        if (new Vector2(evnt.ID.x, evnt.ID.y) != id)
            return;

        if (Mathf.Abs(evnt.LerpValue - obstacle.LinearMovementTarget) > errorMargin)
        {
            obstacle.ForceLinearMovementTarget(evnt.LerpValue);
        }
    }

    void TriggerUpdateEvent()
    {
        MovingSawbladeUpdateEvent evnt = MovingSawbladeUpdateEvent.Create(GlobalTargets.OnlyClients, ReliabilityModes.Unreliable);
        evnt.ID = new Vector2(transform.position.x, transform.position.z);
        evnt.LerpValue = obstacle.LinearMovementTarget;
        evnt.Send();
    }
}
