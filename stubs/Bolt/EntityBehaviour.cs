// Stand-in for Bolt: the behaviours on an entity, called when it is attached, gains control, simulates and executes commands, and is detached.
using UnityEngine;

namespace Bolt
{
    public abstract class EntityBehaviour : MonoBehaviour
    {
        private BoltEntity boltEntity;

        public BoltEntity entity
        {
            get
            {
                if (boltEntity == null)
                {
                    boltEntity = GetComponentInParent<BoltEntity>();
                }
                return boltEntity;
            }
        }

        public virtual void Attached() { }
        public virtual void Detached() { }
        public virtual void ControlGained() { }
        public virtual void SimulateController() { }
        public virtual void ExecuteCommand(Command command, bool resetState) { }
    }

    public abstract class EntityBehaviour<TState> : EntityBehaviour where TState : IState
    {
        public TState state
        {
            get { return entity.GetState<TState>(); }
        }
    }
}
