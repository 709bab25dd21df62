/*
 * Declares panorama and map-view flags, publishing of a session snapshot image, and uploading
 * snapshots for an activity and session.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Activity
{
    public interface ISessionSnapshotManager
    {
        public bool IsPanorama { get; set; }
        public bool IsMapView { get; set; }
        public void PublishSnapshotForSession(SessionSnapshotImage image);
        /// <summary>
        /// The snapshots argument is optional and defaults to null, and the result is a bool.
        /// </summary>
        Task<bool> UploadSnapshots(string activityId, string sessionId, IEnumerable<string> snapshots = null);
    }
}
