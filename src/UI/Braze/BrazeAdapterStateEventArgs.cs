/*
 * Carries a single BrazeAdapterState, fixed at construction, as the payload for adapter
 * state-change events.
 */
using System;

namespace Sydenor.UI.Braze
{
    public class BrazeAdapterStateEventArgs : EventArgs
    {
        public BrazeAdapterState State { get; }

        public BrazeAdapterStateEventArgs(BrazeAdapterState state)
        {
            State = state;
        }
    }
}
