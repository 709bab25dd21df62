/*
 * Loads the user's personal record definitions through a per-user cache, turns them into display
 * items and checks finished activities against them. All definitions live as one array under the
 * single key "all_personal_records". AnalyzeActivityForRecordsAsync sets Record on the loaded
 * entries an activity beats and stores the whole loaded list back. Upload status messages clear
 * the cache after a five second delay so the next read goes back to the item provider. Both public
 * queries return an empty list while the PersonalRecords feature flag is off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Login;
using Sydenor.Backend.PersonalRecords.Analyzers;
using Sydenor.Backend.PersonalRecords.Cache;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.Backend.PersonalRecords.Model.DataContainer;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.PersonalRecords
{
    public class PersonalRecordsManager: EventAggregatorSubscriber, 
                                         IPersonalRecordsManager, 
                                         ICachedData,
                                         IHandle<ActivityUploadStatusMessage>
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private const string PersonalRecordsCacheName = "personal_records_cache";
        private static readonly TimeSpan PersonalRecordsSetupLifeTime = TimeSpan.FromHours(1);
        private static readonly TimeSpan PersonalRecordsSetupValidityTime = TimeSpan.FromMinutes(15);
        
        private readonly ISydenorCache<PersonalRecordData[]> personalRecordsCache;

        private readonly IFeatureManager featureManager;

        /// <summary>
        /// Keyed by record type and filled once by RegisterAnalyzers in the constructor; a type
        /// without an entry is logged and skipped during analysis.
        /// </summary>
        private readonly Dictionary<PersonalRecordType, PersonalRecordAnalyzer> recordAnalyzers;
        
        public PersonalRecordsManager(HttpRequestManager requestManager,
                                      IOAuthTokenProvider oAuthTokenProvider,
                                      ICurrentDateTimeProvider currentDateTimeProvider,
                                      IEventAggregator messenger,
                                      IFeatureManager featureManager):base(messenger, true)
        {
            // Checked first because the cache builder below reads its UserId.
            if (oAuthTokenProvider == null)
                throw new ArgumentNullException(nameof(oAuthTokenProvider));

            // Entries are loaded by PersonalRecordsCacheItemProvider, and the cache is bound to
            // the user id read once here.
            this.personalRecordsCache = SydenorCacheBuilder<PersonalRecordData[]>
                .GetBuilder(PersonalRecordsCacheName, setup =>
                    new PersonalRecordsCacheItemProvider(requestManager,
                                                         currentDateTimeProvider,
                                                         setup))
                .WithUserId(oAuthTokenProvider.UserId)
                .WithDefaultLifeTime(PersonalRecordsSetupLifeTime)
                .WithDefaultItemTimeValidity(PersonalRecordsSetupValidityTime)
                .WithoutSizeLimitation()
                .WithCleanUpOnStart()
                .Build();

            this.featureManager = featureManager;
            this.recordAnalyzers = new Dictionary<PersonalRecordType, PersonalRecordAnalyzer>();
            RegisterAnalyzers();
        }

        void IHandle<ActivityUploadStatusMessage>.Handle(ActivityUploadStatusMessage message)
        {
            // Only Success, Pending and Uploading trigger a refresh; any other state leaves the
            // cache as it is.
            if (message.State != ActivityUploadState.Success &&
                message.State != ActivityUploadState.Pending &&
                message.State != ActivityUploadState.Uploading)
                return;

            // Started without awaiting, so the handler returns at once while the delay runs in the
            // background.
            DelayedClearCache(TimeSpan.FromSeconds(5)).AsyncCall();
        }

        private async Task DelayedClearCache(TimeSpan delay)
        {
            await Task.Delay(delay);
            // The manager may have been disposed during the delay; clearing is skipped then.
            if (!Disposed)
                ClearCachedData();
        }

        /// <summary>
        /// Calls that pass a CancellationToken resolve to this private overload; the parameterless
        /// call resolves to the public one below.
        /// </summary>
        private async Task<IReadOnlyList<PersonalRecordData>> GetPersonalRecordsAsync(CancellationToken ct = default)
        {
            return await this.personalRecordsCache.GetAsync("all_personal_records", ct);
        }

        private async Task UpdateRecords(IReadOnlyList<PersonalRecordData> updatedData, CancellationToken ct = default)
        {
            // Copies the list into a new array and stores it under the same key that reads use,
            // replacing the previous entry.
            await this.personalRecordsCache.AddOrUpdateAsync("all_personal_records", updatedData.ToArray(), ct);
        }

        public void ClearCachedData()
        {
            // Invalidation is started without awaiting, so this method returns before it finishes.
            personalRecordsCache.InvalidateAllAsync().AsyncCall();
        }

        private PersonalRecordItem CreateRecordItem(PersonalRecordData data)
        {
            try
            {
                // Entries without a record give null, and so do entries whose type or period fails
                // to parse; callers filter the nulls out.
                return data.Record != null ? new PersonalRecordItem(data) : null;
            }
            catch (ArgumentException e)
            {
                Log.Warn("Personal record couln't be parsed: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns only definitions that already hold an achieved record; for example 7 cached
        /// definitions, 2 without a record and 1 with an unknown root id, give 4 items.
        /// </summary>
        public async Task<List<PersonalRecordItem>> GetPersonalRecordsAsync()
        {
            if (!featureManager.HasFlag(FeatureFlag.PersonalRecords))
                return new List<PersonalRecordItem>();

            var records = await GetPersonalRecordsAsync(CancellationToken.None);
            return records.Select(CreateRecordItem)
                          .Where(x => x != null)
                          .ToList();
        }

        /// <summary>
        /// Runs each cached definition's analyzer on the activity and, for every non-null result,
        /// replaces that definition's Record; returns the achieved ones sorted by priority, keeping
        /// one per root id.
        /// </summary>
        public async Task<List<PersonalRecordItem>> AnalyzeActivityForRecordsAsync(ActivityData data, IRealRider realRider)
        {
            if (!featureManager.HasFlag(FeatureFlag.PersonalRecords))
                return new List<PersonalRecordItem>();

            var achieved = new List<PersonalRecordData>();
            var records = await GetPersonalRecordsAsync(CancellationToken.None);
            foreach (var pendingRecord in records)
            {
                // Parse throws ArgumentException for an unknown root id; such a record is logged
                // and skipped.
                PersonalRecordType recordType;
                try
                {
                    recordType = PersonalRecordTypeExtension.Parse(pendingRecord.RootId);
                }
                catch (ArgumentException e)
                {
                    Log.Warn($"Personal record '{pendingRecord.RootId}' (id:{pendingRecord.Id}) couldn't be parsed: " + e.Message);
                    continue;
                }

                if (!recordAnalyzers.TryGetValue(recordType, out var analyzer))
                {
                    Log.Warn($"Analyzer for personal record '{pendingRecord.RootId}' (id:{pendingRecord.Id}) is not implemented.");
                    continue;
                }

                // A null result means the activity didn't beat the stored record.
                var result = analyzer.AnalyzeAndCompare(data, realRider, pendingRecord);
                if (result == null)
                    continue;

                // Set on the loaded entry itself, so the write below stores the whole loaded list,
                // achieved and unchanged entries alike, with the new values.
                pendingRecord.Record = result;
                achieved.Add(pendingRecord);
            }

            // Nothing is written when no record was beaten.
            if (achieved.Count > 0)
                await UpdateRecords(records);

            var resultList = new List<PersonalRecordItem>();
            // SortAndRemoveDuplicities sorts and filters achieved in place; an entry that still
            // fails to construct, for example one with a TimeRangeDays other than -1 or 30, is
            // logged and left out of the result but remains saved.
            foreach (var record in SortAndRemoveDuplicities(achieved))
            {
                try
                {
                    resultList.Add(new PersonalRecordItem(record));
                }
                catch (ArgumentException e)
                {
                    Log.Warn("Personal record couln't be parsed: " + e.Message);
                }
            }
            
            // achieved has already lost its duplicates here, so this count leaves out dropped
            // duplicates but still includes records that failed to construct.
            Log.Info($"Achieved {achieved.Count} personal records:\n{string.Join("\n", achieved.Select(x=> $"[{x.RootName} : {x.Record.Value} {x.Unit}]"))}");
            Log.Info($"Showing {resultList.Count} filtered results: {string.Join(", ",resultList.Select(x => x.RootName))}");
            
            return resultList;
        }

        /// <summary>
        /// Sorts in place by descending priority, then for each root id occurring more than once
        /// keeps only the entry with the smallest TimeRangeDays and returns the same list instance;
        /// for example longest-ride at -1 and at 30 days keeps the -1 entry. List.Sort isn't
        /// stable, so ties in priority or days have no fixed order.
        /// </summary>
        private static List<PersonalRecordData> SortAndRemoveDuplicities(List<PersonalRecordData> list)
        {
            //sort according to priority first
            list.Sort((l, r) => r.Priority.CompareTo(l.Priority));

            var recordsToRemove = new List<PersonalRecordData>();
            //filter duplicities
            foreach (var duplicities in list.GroupBy(x => x.RootId).Where(x => x.Count() > 1))
            {
                var recordsSorted = duplicities.ToList();
                // Ascending days put -1 before 30, so the all-time entry is the one kept.
                recordsSorted.Sort((l, r) => l.TimeRangeDays.CompareTo(r.TimeRangeDays));
                recordsSorted.Skip(1).ForEach(x => recordsToRemove.Add(x));
            }

            // PersonalRecordData doesn't override Equals, so Contains matches by reference and
            // removes exactly the collected duplicate objects.
            list.RemoveAll(x => recordsToRemove.Contains(x));

            return list;
        }

        /// <summary>
        /// Each of the seven types Parse can return gets one analyzer, the three peak power types
        /// sharing a class set to a 1, 5 or 20 minute window; Dictionary.Add throws on a repeated
        /// key, so registering a type twice fails construction.
        /// </summary>
        private void RegisterAnalyzers()
        {
            recordAnalyzers.Add(PersonalRecordType.LongestRide,
                                new PersonalRecordLongestRideAnalyzer());
            recordAnalyzers.Add(PersonalRecordType.BiggestClimb,
                                new PersonalRecordBiggestClimbAnalyzer());
            recordAnalyzers.Add(PersonalRecordType.MostEnergy,
                                new PersonalRecordMostEnergyAnalyzer());
            recordAnalyzers.Add(PersonalRecordType.NewFtp,
                                new PersonalRecordNewFtpAnalyzer());
            recordAnalyzers.Add(PersonalRecordType.PeakPower1Min,
                                new PersonalRecordPeakPowerAnalyzer(TimeSpan.FromMinutes(1)));
            recordAnalyzers.Add(PersonalRecordType.PeakPower5Min,
                                new PersonalRecordPeakPowerAnalyzer(TimeSpan.FromMinutes(5)));
            recordAnalyzers.Add(PersonalRecordType.PeakPower20Min,
                                new PersonalRecordPeakPowerAnalyzer(TimeSpan.FromMinutes(20)));
        }
    }
}
