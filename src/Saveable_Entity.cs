/*
 * Base for saveable Bolt event listeners. Init marks the entity initialized, and the other hooks
 * do nothing until overridden.
 */
using System;
using Bolt;

public class Saveable_Entity : GlobalEventListener {
    protected bool initialized;

    public Action<EntityInitEvent> OnEntityInit;

    public virtual void Init() {
        initialized = true;
    }

    public virtual void ReadyFields() {
    }

    public virtual void Activate() {
    }

    public virtual void Deactivate() {
    }
}
