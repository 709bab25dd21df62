/*
 * Loads a route's live segments asynchronously, or converts already fetched LiveSegmentsInfoData
 * into RouteLiveSegments for a given route id.
 */
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.LiveSegment.Api.Model;
using Sydenor.Backend.LiveSegment.Model;

namespace Sydenor.Backend.LiveSegment
{
    public interface ILiveSegmentManager
    {
        Task<RouteLiveSegments> GetLiveSegmentsAsync(int routeId, CancellationToken ct = default);
        RouteLiveSegments ConvertRouteLiveSegments(LiveSegmentsInfoData info, int routeId);
    }
}
