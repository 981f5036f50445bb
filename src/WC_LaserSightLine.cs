using UnityEngine;

/// <summary>
/// A straight line from this object along its forward, cut at the first thing it hits. Shown for a
/// set duration (a laser sight, a charging beam), then it hides itself.
/// </summary>
public class WC_LaserSightLine : MonoBehaviour
{
    [SerializeField] private LineRenderer line;
    [SerializeField] private LayermaskVariable collisionMask;
    [SerializeField] private float range = 20f;

    private float duration;
    private float timer;
    private bool active;
    private RaycastHit hit;

    private void Awake()
    {
        if (line == null)
        {
            line = GetComponentInChildren<LineRenderer>();
        }
    }

    public void SetDuration(float duration)
    {
        this.duration = duration;
    }

    public void SetColor(Color color)
    {
        line.startColor = color;
        line.endColor = color;
    }

    public void Activate()
    {
        timer = 0f;
        active = true;
        line.enabled = true;
        UpdateLine();
    }

    public void Deactivate()
    {
        active = false;
        line.enabled = false;
    }

    private void Update()
    {
        if (!active)
        {
            return;
        }

        timer += Time.deltaTime;
        if (timer >= duration)
        {
            Deactivate();
            return;
        }

        UpdateLine();
    }

    private void UpdateLine()
    {
        Vector3 start = transform.position;
        Vector3 end = start + transform.forward * range;

        if (collisionMask != null && Physics.Raycast(start, transform.forward, out hit, range, collisionMask.Variable))
        {
            end = hit.point;
        }

        line.SetPosition(0, start);
        line.SetPosition(1, end);
    }
}
