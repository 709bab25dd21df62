/*
 * Declares upload, local storage and share-image publishing for activities, on top of ICachedData.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Activity
{
    public interface IActivityManager : ICachedData
    {
        /// <summary>
        /// This overload returns void and cannot be awaited, while UploadActivityAsync yields an
        /// ActivityData.
        /// </summary>
        void UploadActivity(ActivityData activity, CancellationToken ct = default);
        Task<ActivityData> UploadActivityAsync(ActivityData activity, CancellationToken ct = default);
        /// <summary>
        /// An upload in progress is identified by the activity's local Guid.
        /// </summary>
        bool IsActivitySending(Guid localId);
        void Save(ActivityData activity);
        void Delete(ActivityData activity);
        IReadOnlyList<ActivityData> GetLocalActivities();
        void PublishImageForActivity(ActivityShareImage image);
    }
}
