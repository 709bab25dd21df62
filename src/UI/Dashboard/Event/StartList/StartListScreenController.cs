/*
 * Fetches one event, either an online race or a group ride chosen by EventType and Id. It pushes
 * that event's racers into the list controller after a name filter and a sort. Start loads once,
 * and Update reloads whenever 300 seconds have passed since the last attempt. Search, SetOrderType
 * and SetOrder change only the filter state and re-sort the cached event, without fetching it
 * again. LoadUserSetup fetches a rider's avatar setup and hands it to the screen only if that
 * rider is still the latest one requested.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Event;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Common.Screens;
using PeldaRia.Utils.Clocks;

namespace Sydenor.UI.Dashboard.Event.StartList {
    public class StartListScreenController : AppScreenController {
        public int Id { get; set; }
        public EventType EventType { get; set; }

        private string userNameFilter = string.Empty;
        /// <summary>
        /// The interval is in seconds and is compared with Clock.SecondsSince of the last attempt.
        /// </summary>
        private const float AutoRefreshInterval = 300;

        private RacersOrderType orderType;
        private RacersOrderDirection orderDirection;

        /// <summary>
        /// This is stamped when a load starts, not when it ends, so a slow or failed request still
        /// waits the full interval before Update retries.
        /// </summary>
        private TimeSpan lastLoadDataAttempt;

        private StartListScreenBase screen;
        private EventData eventDetail;
        private EventManager eventManager;

        private IAvatarInfoManager avatarInfoManager;

        private string selectedUserFirebaseUid;

        public RacersListViewController RacersListViewController { get; set; }
        public bool IsExternalEvent => eventDetail is not null && eventDetail.IsExternal();

        protected override void Awake() {
            base.Awake();
            eventManager = IoC.Get<EventManager>();
            screen = GetComponent<StartListScreenBase>();
            avatarInfoManager = IoC.Get<IAvatarInfoManager>();
        }

        protected override void Start() {
            base.Start();
            LoadData().AsyncCall();
        }

        protected void Update() {
            if (Clock.SecondsSince(lastLoadDataAttempt) > AutoRefreshInterval) {
                LoadData().AsyncCall();
            }
        }

        protected override void OnDestroy() {
            selectedUserFirebaseUid = null;
            base.OnDestroy();
        }

        public void Search(string userName) {
            userNameFilter = userName;
            UpdateRacerList();
        }

        public void SetOrderType(RacersOrderType type) {
            orderType = type;
            UpdateRacerList();
        }

        public void SetOrder(RacersOrderDirection order) {
            orderDirection = order;
            UpdateRacerList();
        }

        private async Task LoadData() {
            screen.ShowLoading(true);
            lastLoadDataAttempt = Clock.Now;
            // Any other event type fetches nothing and leaves eventDetail as it was.
            if (EventType == EventType.Race) {
                eventDetail = await eventManager.GetOnlineRaceDetailFromApi(Id, default);
            } else if (EventType == EventType.GroupRide) {
                eventDetail = await eventManager.GetGroupRideDetailFromApi(Id, default);
                if (eventDetail != null) {
                    // The leader id is set before the list is rebuilt, so UpdateRacerList can put
                    // the leader first.
                    RacersListViewController.GroupRideLeaderId = ((GroupRideData)eventDetail).LeaderId;
                }
            }
            // IsExternalEvent reads false while eventDetail is null.
            RacersListViewController.IsExternal = IsExternalEvent;
            // The fetch can finish after this component is destroyed, and the screen must not be
            // touched then.
            if (IsDestroyed) {
                return;
            }

            if (eventDetail != null) {
                UpdateRacerList();
            } else {
                // On failure the previously shown list is kept, and the spinner is still hidden
                // below.
                log.Warn("Online race detail download failed");
            }
            screen.ShowLoading(false);
        }

        public async Task LoadUserSetup(string firebaseUid) {
            if (string.IsNullOrEmpty(firebaseUid)) {
                return;
            }

            // Records the latest request, so an earlier request that finishes later is dropped by
            // the check below.
            selectedUserFirebaseUid = firebaseUid;
            UserAvatarSetup userSetup = await avatarInfoManager.GetAnyUserAvatarSetupAsync(firebaseUid);
            if (IsDestroyed) {
                return;
            }
            if (userSetup != null && selectedUserFirebaseUid == firebaseUid) {
                await screen.ShowUserSetup(userSetup);
            }
        }

        private void UpdateRacerList() {
            if (eventDetail == null) {
                return;
            }
            var racers = eventDetail.Racers;
            
            if (!string.IsNullOrWhiteSpace(userNameFilter)) {
                // This is a case-insensitive substring match, because both sides are lowered. A
                // blank or whitespace filter keeps every racer.
                racers = racers.Where(a => a.Name.ToLower().Contains(userNameFilter.ToLower())).ToList();
            }
            
            // The leader flag is the primary key (true sorts before false when descending), so the
            // chosen field orders racers only within the leader and non-leader groups.
            var orderedList = racers.OrderByDescending(r => r.UserId == RacersListViewController.GroupRideLeaderId);
            
            // Example: Ftp ascending over FTPs 310, 150 and 200, with the 200 rider as leader,
            // gives 200, 150, 310.
            if (orderType == RacersOrderType.Ftp) {
                orderedList = orderDirection == RacersOrderDirection.Ascending
                    ? orderedList.ThenBy(r => r.Ftp)
                    : orderedList.ThenByDescending(r => r.Ftp);
            } else {
                orderedList = orderDirection == RacersOrderDirection.Ascending
                    ? orderedList.ThenBy(r => r.Name)
                    : orderedList.ThenByDescending(r => r.Name);
            }

            RacersListViewController.SetItems(orderedList);
        }

        public enum RacersOrderDirection {
            Ascending,
            Descending,
        }

        public enum RacersOrderType {
            Name,
            Ftp,
        }
    }
}
