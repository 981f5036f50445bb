// Stands for the code Bolt generated from the game's network asset: the entity listener (the game sends no entity events).
namespace Bolt
{
    public abstract class EntityEventListener<TState> : EntityBehaviour<TState> where TState : IState
    {
    }
}
