/*
 * Defines the adapter lifecycle states, plus the event argument that adapters raise with the new
 * state whenever their State changes.
 */
using JetBrains.Annotations;

namespace Sydenor.UI.Braze
{
    public enum BrazeAdapterState
    {
        Undefined,
        Initializing,
        InitializationFailed,
        Ready
    }

    public class BrazeAdapterStateEventArgs : System.EventArgs
    {
        [NotNull]
        public BrazeAdapterState State { get; }

        public BrazeAdapterStateEventArgs([NotNull] BrazeAdapterState state)
        {
            State = state;
        }
    }
}
