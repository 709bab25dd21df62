/*
 * Turns per-split leaderboard data and the current rider into what SplitResultsView shows.
 * UpdateSplit is the entry point, called repeatedly with the current split. At most about once a
 * second, or at once when a split is passed, it rebuilds the visible rows. After a split is passed
 * it shows the on-split panel and schedules the whole view to be destroyed. The race and
 * time-trial paths each pick a leader row plus the rows around the rider, and return which
 * displayed row is the rider and which is the reference leader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Training.Splits
{
    public class SplitResultsViewController : ViewController
    {
        const int HideSplitResultsInterval = 15;

        SplitResultsView view;

        /// <summary>
        /// Set once a hide is scheduled. From then on UpdateSplit ignores all calls until the view
        /// is destroyed.
        /// </summary>
        bool hiding;
        /// <summary>
        /// Latches after the results are rebuilt while the rider is at the finish, so they are not
        /// rebuilt again.
        /// </summary>
        bool finishResultsUpdated;
        TimeSpan resultsUpdateTimestamp;

        public UnitSystem UnitSystem { get; private set; }

        public UserSettingsDataLocal SettingsLocal { get; private set; }
        /// <summary>
        /// Number of columns that fit times three rows, or 0 while there is no view.
        /// </summary>
        int MaxResultsToDisplayCount => view == null ? 0 : view.ResultColumns * SplitResultsView.ResultsPerColumn;

        protected override void Awake()
        {
			
            base.Awake();
            UnitSystem = IoC.Get<IUserManager>().GetUser().UnitSystem;
            SettingsLocal = IoC.Get<IUserManager>().GetLocalSettings();
            view = GetComponent<SplitResultsView>();
        }

        public void UpdateSplit (RouteDetailSplitData currentSplit, List<UserSplitResultData> results, IRouteRider rider, double splitTime, bool splitPassed, bool race)
        {
            if(hiding)
            {
                return;
            }

            // The flag and time are only updated when a rebuild happens, so a passed split still
            // rebuilds even within a second of the last one.
            if ((Clock.SecondsSince(resultsUpdateTimestamp) > 1 || splitPassed) && !finishResultsUpdated)
            {
                UpdateResults(results, rider, splitTime, splitPassed, race);
                resultsUpdateTimestamp = Clock.Now;
                finishResultsUpdated = rider.IsAtFinish;
            }
            	
            if (splitPassed)
            {
                // The rank is computed from the raw results and the rider's time, separately from
                // the row positions built above.
                var rank = SplitsHelper.GetSplitRank(splitTime, results, race);
                view.ShowOnSplitPanel(currentSplit.Name, rider.Username, rank, splitTime);
                // Hiding destroys the whole results view 15 seconds later, not only the on-split
                // panel.
                HideAfter(HideSplitResultsInterval);
                return;
            }

            if (!rider.IsAtFinish)
            {
                view.UpdateApproachingSplitPanel(currentSplit.Name, currentSplit.Distance, rider.RouteDistance);
            }
        }

        void UpdateResults (List<UserSplitResultData> splitResults, IRider rider, double splitTime, bool splitPassed, bool race)
        {
			
            var results = GetResultsToDisplay(splitResults, rider, splitTime, splitPassed, race, out var mainRiderIndex, out var leaderIndex);
            // Null or single-row lists leave the current rows untouched.
            if (results is not { Count: > 1 })
            {
                return;
            }
            // A negative difference removes nothing. Missing rows are then appended by
            // SetResultView, because i runs upward from 0.
            view.RemoveResults(view.DisplayedResults - results.Count);
            for (var i = 0; i < results.Count; i ++)
            {
                var mainRider = i == mainRiderIndex;
                var leader = i == leaderIndex;
                // Colours cycle through RiderColors by row index. When there is no leader row, the
                // leader time passed in is 0, so a non-leader row shows its full time as the gap.
                view.SetResultView(i, results[i].Position, Colors.RiderColors[i % Colors.RiderColors.Length], results[i].UserAvatarUrl, results[i].NameShort, results[i].Time.TotalSeconds, leaderIndex == -1 ? 0 : results[leaderIndex].Time.TotalSeconds, mainRider, leader);
            }
        }

        void HideAfter (float delay)
        {
            if(hiding)
            {
                return;
            }
			
            // Invoke finds Hide by its name as a string, so renaming Hide breaks the delayed hide.
            Invoke("Hide", delay);
            hiding = true;
        }

        void Hide()
        {
            Destroy(view.gameObject);
        }

        List<SplitResult> GetResultsToDisplay(List<UserSplitResultData> splitResults, IRider rider, double splitTime, bool splitPassed, bool race, out int mainRiderIndex, out int leaderIndex)
        {
            if (race)
            {
                return GetRaceResultsToDisplay(splitResults, rider, splitTime, splitPassed, out mainRiderIndex, out leaderIndex);
            }
            return GetTimeTrialResultsToDisplay(splitResults, rider, splitTime, splitPassed, out mainRiderIndex, out leaderIndex);
        }

        List<SplitResult> GetTimeTrialResultsToDisplay(List<UserSplitResultData> splitResults, IRider rider, double splitTime, bool splitPassed, out int mainRiderIndex, out int leaderIndex)
        {
            // Works on a copy so the inserted rider entry never ends up in the caller's list.
            var allResults = (splitResults?.ToList()) ?? new List<UserSplitResultData>();		
            mainRiderIndex = SplitsHelper.InsertSplitResult(allResults, CreateMainRiderResult(rider, splitTime));
            // Row 0 is always the top entry. It shows rank 0, which hides the rank, when that
            // entry is the rider's unsubmitted time, and 1 otherwise.
            var results = new List<SplitResult>
            {
                new SplitResult(allResults[0]) { Position = (mainRiderIndex == 0 & !splitPassed) ? 0 : 1}
            };
            // Rows continue from the rider's own entry, or from index 1 when the rider is on top,
            // until the limit is reached. With a limit of 6 and the rider inserted at 4 of 10
            // entries, the rows are entries 0, 4, 5, 6, 7 and 8.
            for (var i = Math.Max(mainRiderIndex, 1); i < allResults.Count && results.Count < MaxResultsToDisplayCount; i ++)
            {
                var result = new SplitResult(allResults[i]);
                if (i == mainRiderIndex)
                {
                    // The rider's rank is taken against the original list, which lacks the
                    // inserted entry. Before the split is passed the rider row gets 0, which hides
                    // the rank.
                    result.Position = splitPassed ? SplitsHelper.GetSplitRank(result.Time.TotalSeconds, splitResults, false) : 0;
                }
                else
                {
                    // After passing, the inserted rider entry sits ahead of these rows, so their
                    // stored positions move down one place.
                    result.Position = splitPassed ? result.Position + 1 : result.Position;
                }
                results.Add(result);
            }
            // The loop starts at the rider's entry, so the rider is always displayed row 1 unless
            // it is on top.
            mainRiderIndex = mainRiderIndex == 0 ? 0 : 1;
            // When the rider leads, the row after it is the reference for the time gaps, or -1 if
            // there is none. Otherwise row 0 is.
            leaderIndex = mainRiderIndex == 0 ? results.Count > 1 ? 1 : -1 : 0;
            return results;
        }

        /// <summary>
        /// Race: the rider's existing entry is used if present, otherwise one is inserted. Shows
        /// the leader plus the rows just ahead of the rider, ending with the rider; a rider in
        /// the lead is followed by the next row.
        /// </summary>
        List<SplitResult> GetRaceResultsToDisplay(List<UserSplitResultData> splitResults, IRider rider, double splitTime, bool splitPassed, out int mainRiderIndex, out int leaderIndex)
        {
			
            var allResults = (splitResults?.ToList()) ?? new List<UserSplitResultData>();
            mainRiderIndex = allResults.FindIndex(r => r.UserId == rider.UserId);
            if (mainRiderIndex == -1)
            {
                mainRiderIndex = SplitsHelper.InsertSplitResult(allResults, CreateMainRiderResult(rider, splitTime));
            }
            var results = new List<SplitResult>
            {
                new SplitResult(allResults[0])
                {
                    Position = (mainRiderIndex == 0 & !splitPassed) ? 0 : 1
                }
            };
            // With a limit of 6 and the rider at index 7, i runs from 3 to 7, giving the leader
            // plus five rows ending with the rider. When the rider leads, only index 1 is added.
            for (var i = Math.Max(1, mainRiderIndex - (MaxResultsToDisplayCount - 2)); i <= Math.Max(mainRiderIndex, 1) && i < allResults.Count; i ++)
            {
                results.Add(new SplitResult(allResults[i])
                {
                    Position = i < mainRiderIndex || splitPassed ? i + 1 : (i == mainRiderIndex ? 0 : i)
                });
            }

            mainRiderIndex = mainRiderIndex == 0 ? 0 : results.Count - 1;
            leaderIndex = mainRiderIndex == 0 ? results.Count > 1 ? 1 : -1 : 0;
            return results;
        }

        /// <summary>
        /// Builds the rider's provisional entry from the current split time. UpdateRiderInfo
        /// returns the object that is inserted.
        /// </summary>
        static UserSplitResultData CreateMainRiderResult (IRider rider, double splitTime)
        {
            var result = new UserSplitResultData
            {
                UserId = rider.UserId,
                Time = TimeSpan.FromSeconds(splitTime)
            };
            return result.UpdateRiderInfo(rider);
        }
    }
}
