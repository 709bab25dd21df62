// Stand-in for Caliburn.Micro's IHandle / IHandle<TMessage> (message handler interfaces of its event aggregator).
namespace Caliburn.Micro
{
    /// <summary>
    /// Marks a class that handles messages of the event aggregator.
    /// </summary>
    public interface IHandle
    {
    }

    /// <summary>
    /// A handler of messages of type <typeparamref name="TMessage"/> (and of types derived from it).
    /// </summary>
    public interface IHandle<TMessage> : IHandle
    {
        void Handle(TMessage message);
    }
}
