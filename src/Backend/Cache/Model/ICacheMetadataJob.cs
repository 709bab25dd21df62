/*
 * An internal metadata job exposes its type and a Task to await.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Cache.Model
{
    internal interface ICacheMetaDataJob
    {
        CacheMetaDataJobType Type { get; }
        Task CommonCompletionSourceTask { get; }
    }
}
