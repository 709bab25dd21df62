/*
 * Fetches a route's live segments from the server API and turns them into a RouteLiveSegments
 * result, or builds one from bundled JSON resources when the fake-segments setting is on. The
 * response goes through ConvertRouteLiveSegments, which sets the connection type from the premium
 * flag, converts each segment with LiveSegmentConvertor and keeps only segments with both
 * endpoints. Failures do not propagate: any exception ends in a result marked Error.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.LiveSegment.Api;
using Sydenor.Backend.LiveSegment.Api.Model;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using Caliburn.Micro;
using fastJSON;
using UnityEngine;
using ILogger = NLog.ILogger;

namespace Sydenor.Backend.LiveSegment
{
    public class LiveSegmentManager : ILiveSegmentManager
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly HttpRequestManager httpRequestManager;

        public LiveSegmentManager(HttpRequestManager httpRequestManager)
        {
            // A null argument falls back to the instance registered in the Caliburn IoC container.
            this.httpRequestManager = httpRequestManager ?? IoC.Get<HttpRequestManager>();
        }

        public async Task<RouteLiveSegments> GetLiveSegmentsAsync(int routeId, CancellationToken ct = default)
        {
            if (AppConfig.LiveSegmentsFake)
            {
                return GetLiveSegmentMock(routeId);
            }

            try
            {
                var response = await new GetStravaLiveSegmentsApiOperation(routeId, ct).SendAsync(httpRequestManager, QueueId.ServiceRequests);
                return ConvertRouteLiveSegments(response, routeId);
            }
            catch (Exception e)
            {
                // Cancellation through ct also lands here, so callers get an Error result rather
                // than an OperationCanceledException.
                Log.Error(e, "Processing live segment [routeId: {0}] error: {1}", routeId, e.Message);
                return new RouteLiveSegments { ConnectionType = LiveSegmentConnectionType.Error, RouteId = routeId };
            }
        }

        public RouteLiveSegments ConvertRouteLiveSegments(LiveSegmentsInfoData info, int routeId)
        {
            var result = new RouteLiveSegments { RouteId = routeId };
            // A null response gives the route id, the default connection type and an empty segment
            // list.
            if (info == null) return result;
            result.ConnectionType = info.IsPremiumUser ? LiveSegmentConnectionType.Premium : LiveSegmentConnectionType.Common;
            // Conversion runs before validation, so a segment whose start or end array has fewer
            // than two values becomes an item with a null endpoint and is filtered out here.
            result.Segments = info.Segments.Select(a => LiveSegmentConvertor.Convert(a)).Where(iu => ValidateSegment(iu, routeId)).ToList();
            return result;
        }

        private static bool ValidateSegment(LiveSegmentItem liveSegmentItem, int routeId)
        {
            if (liveSegmentItem == null)
            {
                Log.Warn("Processing live segment [routeId: {0}] error: Contains null segment", routeId);
                return false;
            }

            if (liveSegmentItem.Start == null || liveSegmentItem.End == null)
            {
                Log.Warn("Processing live segment [routeId: {0}] error: Contains segment with null point of start or end", routeId);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Any route id not listed returns Premium with no segments. Two ids are built from stored
        /// response data through ConvertRouteLiveSegments. The third resource is read directly as a
        /// finished RouteLiveSegments and so skips segment validation.
        /// </summary>
        private RouteLiveSegments GetLiveSegmentMock(int routeId)
        {
            var result = new RouteLiveSegments { RouteId = routeId, ConnectionType = LiveSegmentConnectionType.Premium };
            const string file1 = "Other/segment_22402174";
            const string file2 = "Other/segments_93338_overlapping_after_mapping";
            const string file3 = "Other/segments_78756_overlapping";

            switch (routeId)
            {
                case 35375:
                    // Resources.Load takes a path relative to a Unity Resources folder, without
                    // the file extension.
                    var s1 = JSON.ToObject<LiveSegmentsInfoData>(Resources.Load<TextAsset>(file1).text);
                    return ConvertRouteLiveSegments(s1, routeId);
                case 93338:
                    var s2 = JSON.ToObject<LiveSegmentsInfoData>(Resources.Load<TextAsset>(file2).text);
                    return ConvertRouteLiveSegments(s2, routeId);
                case 78756:
                    return JSON.ToObject<RouteLiveSegments>(Resources.Load<TextAsset>(file3).text);
                default:
                    return result;
            }
        }
    }
}
