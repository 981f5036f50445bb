// Stand-in for Bolt: commands queued on an entity and executed on it at the next fixed step.
namespace Bolt
{
    public interface ICommandInput
    {
    }

    public abstract class Command
    {
        public int ServerFrame { get; internal set; }
        public bool IsFirstExecution { get; internal set; }
    }
}
