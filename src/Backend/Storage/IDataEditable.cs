/*
 * Saves T after callback edits; SaveIf's callback also returns a bool.
 */
using System;

namespace Sydenor.Backend.Storage
{
    public interface IDataEditable<T>
    {
        void Save(Action<T> dataActions);
        void SaveIf(Func<T, bool> dataActionsFunc);
    }
}
