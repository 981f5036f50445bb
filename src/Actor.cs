/*
 * Keeps an actor's health between zero and its maximum, and lets other components react through
 * the OnDamaged and OnActorDeath events. Initialize takes the maximum from the shared IntVariable
 * when one is assigned, then fills health. Damage lowers health but raises no events itself;
 * callers call CheckHealth afterwards, which invokes OnActorDeath at zero health and OnDamaged
 * otherwise. DestroyActor raises OnActorDeath directly and hides the GameObject.
 */
using UnityEngine;

public class Actor : MonoBehaviour
{
    [Header("Actor Stats")]
    [SerializeField] protected Players player;
    [SerializeField] protected IntVariable SO_maxHealth = null;
    protected int health = 5;
    [SerializeField] protected int maxHealth = 5;
    protected bool invulnerable = false;
    [SerializeField] protected float invincibilityFramesTimer = 0;

    public int OldHealth { get; set; }
    public int Health
    {
        get { return health; }
        set { health = value; }
    }

    public int MaxHealth
    {
        get { return maxHealth; }
    }
    public virtual Players Player
    {
        get { return player; }
        set { player = value; }
    }

    public System.Action<Actor> OnActorDeath;

    public System.Action<Actor> OnDamaged;

    public virtual void Initialize()
    {
        if (SO_maxHealth != null)
        {
            maxHealth = SO_maxHealth.Variable;
        }
        health = maxHealth;
    }
    /// <summary>
    /// True only when the invulnerable flag is off, the invincibility timer has run out and health
    /// is above zero.
    /// </summary>
    public bool IsVulnerable()
    {
        if (!invulnerable && invincibilityFramesTimer <= 0 && health > 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    public virtual bool Damage(Damage damage)
    {
        ModifyHealth((int)damage.HitPoints);
        // Returns true when this hit left health at zero, or when the actor was already dead.
        return IsActorDead();
    }
    /// <summary>
    /// To be used only for minigun
    /// </summary>
    public virtual void Damage(int hitPoints)
    {
        ModifyHealth(hitPoints);
    }
    /// <summary>
    /// Once health is zero, further hits are ignored; otherwise health drops and is clamped at
    /// zero, so 2 health hit for 5 ends at 0, not -3.
    /// </summary>
    private void ModifyHealth(int hitPoints)
    {
        if (IsActorDead())
            return;
        else
        {
            health -= hitPoints;
            health = Mathf.Max(health, 0);
        }        
    }

    /// <summary>
    /// Glue function for health check: Does the damage response and invokes OnActorDeath
    /// </summary>
    /// <returns>Returns true when the actor is dead</returns>
    public bool CheckHealth()
    {
        if (health == 0)
        {
            if(OnActorDeath != null)
              OnActorDeath.Invoke(this);
            return true;
        }
        else
        {
            if(OnDamaged != null)
                OnDamaged.Invoke(this);
        }
        return false;
    }
    public bool IsActorDead()
    {
        return health <= 0;
    }
    /// <summary>
    /// Capped at maxHealth but with no death check, so this can lift an actor at zero health back
    /// above zero.
    /// </summary>
    public virtual void Repair(int heal)
    {
        health += heal;
        health = Mathf.Min(health, maxHealth);
    }

    public virtual void DestroyActor(bool spawnAOE = false)
    {
        if(OnActorDeath != null)
            OnActorDeath.Invoke(this);
        gameObject.SetActive(false);
    }
}
