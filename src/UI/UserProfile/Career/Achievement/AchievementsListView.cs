/*
 * Acts as its own list data source, with four fixed sections: 0 is the screen header with no rows,
 * 1 holds challenges, 2 holds lifetime achievements and 3 holds outdoor achievements. SetData
 * copies the three collections, computes the column count from the current width, then reloads and
 * scrolls to the top. Each data row is a recycled grid item holding exactly columnCount cells,
 * filled from the list starting at row × columnCount. A null or empty section shows one
 * placeholder row instead. The section header views are built once in Initialize and handed back
 * to the list each time it asks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Settings;
using Sydenor.UI.Factories;
using Sydenor.UI.UserProfile.Career.Achievement.Challenge;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
    public class AchievementsListView : UIListView, IListViewDataSource
    {
        private const string SupportLinkButtonPath = "Images/Workouts/Icons/icon-help-fill";

        /// <summary>
        /// Recycle ids keep placeholder, challenge and achievement rows apart in the pool. Lifetime
        /// and outdoor rows share one id, so a recycled row of the other concrete type fails the
        /// "as T" cast and a new row is built.
        /// </summary>
        private const string EmptyItemRecycleId = "EmptyChallengesRecycleId";
        private const string ChallengeItemRecycleId = "ChallengeRecycleId";
        private const string AchievementItemRecycleId = "AchievementRecycleId";

        private const int VerticalSpace = 32;
        /// <summary>
        /// Matches the grid inset in the item base, so section titles line up with the first card.
        /// </summary>
        private const int SideInset = 160;

        public AchievementsListHeaderView HeaderView { get; private set; }
        public AchievementsListSectionHeaderView ChallengesHeaderView { get; private set; }
        public AchievementsListSectionHeaderView LifetimeHeaderView { get; private set; }
        public AchievementsListSectionHeaderView OutdoorHeaderView { get; private set; }

        public Action<CareerAchievementData> DisplayDetailedAchievement { get; set; }

        public Action<ChallengeItem> DisplayDetailedChallenge { get; set; }
        public UIIconButton SupportLinkButton { get; private set; }

        public Action SupportLinkButtonAction { get; set; }

        private IReadOnlyList<ChallengeItem> challenges;
        private IReadOnlyList<CareerAchievementData> lifetimeAchievements;
        private IReadOnlyList<CareerAchievementData> outdoorAchievements;
        /// <summary>
        /// Row counts and cell counts both use this value, and only SetData refreshes it.
        /// </summary>
        private int columnCount;

        protected override void Initialize()
        {
            base.Initialize();

            ListViewFactory.SetStyle(this);
            // DataSource must point at this class so the list queries the section, header and row
            // methods below.
            Destroy(VerticalScrollBar.gameObject);
            DataSource = this;

            HeaderView = Create<AchievementsListHeaderView>();

            // Each title is localized, uppercased and placed 64 down and 160 across inside its
            // header.
            ChallengesHeaderView = CreateSectionHeader(I18n.Other.Get("challenges").ToUpper());
            LifetimeHeaderView = CreateSectionHeader(I18n.Other.Get("lifetime").ToUpper());
            OutdoorHeaderView = CreateSectionHeader(I18n.Other.Get("outdoor").ToUpper());

            // The help button exists only when AppConfig.CanUseExternalBrowser is true. Otherwise
            // SupportLinkButton stays null, which LayoutChildren checks before positioning it.
            if (AppConfig.CanUseExternalBrowser)
            {
                // The button is parented to the outdoor header's holder, so it scrolls with that
                // header.
                SupportLinkButton = ButtonFactory.CreateIconButton(OutdoorHeaderView.NavigationHolderView.transform,
                    Resources.Load<Sprite>(SupportLinkButtonPath));
                SupportLinkButton.name = "SupportLinkButton";
                SupportLinkButton.Size = new Vector2(50, 50);

                // The lambda reads SupportLinkButtonAction at click time, so the screen can assign
                // the action after Initialize.
                SupportLinkButton.OnClick.AddListener(() => { SupportLinkButtonAction?.Invoke(); });
            }
        }

        private AchievementsListSectionHeaderView CreateSectionHeader(string text)
        {
            var headerView = Create<AchievementsListSectionHeaderView>();
            headerView.Set(text, titleVerticalOffset: 64f, titleHorizontalOffset: SideInset);
            return headerView;
        }

        public void SetData(IEnumerable<ChallengeItem> challenges, IEnumerable<CareerAchievementData> lifetimeAchievements,
            IEnumerable<CareerAchievementData> outdoorAchievements)
        {
            // ToList gives stable counts and indexes for the row math. A null input stays null,
            // and its section then shows the placeholder row.
            this.challenges = challenges?.ToList();
            this.lifetimeAchievements = lifetimeAchievements?.ToList();
            this.outdoorAchievements = outdoorAchievements?.ToList();

            // The column count must be set before ReloadData, because CalculateRowCount divides by
            // it.
            columnCount = GetColumnCount();

            ReloadData();
            ScrollToTop(false);
        }

        /// <summary>
        /// The generic argument does not affect this static calculation. For example, a width of
        /// 1920 gives 7 columns.
        /// </summary>
        public int GetColumnCount() => AchievementsListViewItemBase<ChallengeView>.GetItemCount(Width);

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            // autoDestroy is false for sections 0 to 3, so the list keeps the reused header views
            // instead of destroying them.
            autoDestroy = section < 0 || section > 3;
            return section switch
            {
                0 => HeaderView,
                1 => ChallengesHeaderView,
                2 => LifetimeHeaderView,
                3 => OutdoorHeaderView,
                _ => null
            };
        }

        public float GetHeaderHeight(UIListView listView, int section) => section switch
        {
            0 => HeaderView.Height,
            1 => ChallengesHeaderView.Height,
            2 => LifetimeHeaderView.Height,
            3 => OutdoorHeaderView.Height,
            _ => 0f
        };

        public UIListViewItem GetItem(UIListView listView, int section, int row) => section switch
        {
            1 => GetChallengeView(row),
            2 => GetAchievementView<AchievementsListViewItem, AchievementView>(lifetimeAchievements, row),
            3 => GetAchievementView<OutdoorAchievementsListViewItem, OutdoorAchievementView>(outdoorAchievements, row),
            _ => null
        };

        /// <summary>
        /// Returns one grid row of challenge cards, or the placeholder when there are no
        /// challenges.
        /// </summary>
        private UIListViewItem GetChallengeView(int row)
        {
            if (challenges.IsNullOrEmpty())
                return GetEmptyView();

            var view = GetRecycledItem(ChallengeItemRecycleId) as ChallengesListViewItem;

            if (view == null)
            {
                view = Create<ChallengesListViewItem>();
                view.RecycleId = ChallengeItemRecycleId;
                view.AutoDestroy = true;
            }

            // These two loops resize a recycled row to exactly columnCount cells, flagging a
            // relayout whenever the cell count changes. This matters when the column count differs
            // from the one the row was built with.
            while (view.Count < columnCount)
            {
                var challengeView = Create<ChallengeView>(transform);
                challengeView.name = "challengeView";
                view.Add(challengeView);
                view.NeedsLayoutChildren = true;
            }

            while (view.Count > columnCount)
            {
                var challengeView = view.GetLast();
                Destroy(challengeView.gameObject);
                view.Remove(challengeView);
                view.NeedsLayoutChildren = true;
            }

            for (var i = 0; i < columnCount; i++)
            {
                // Example: with 7 columns, row 2 and cell 3 show challenge 17. Cells past the end
                // of the list are hidden, so the final row can be partly empty.
                var offset = row * columnCount + i;
                var challengeView = view.Get(i);

                if (offset < challenges.Count)
                {
                    challengeView.Hidden = false;
                    challengeView.Set(challenges[offset]);
                    // Recycled cells keep their old handlers, so listeners are cleared first. Each
                    // closure captures its own loop-local offset.
                    challengeView.OnClick.RemoveAllListeners();
                    challengeView.OnClick.AddListener(() => DisplayDetailedChallenge(challenges[offset]));
                }
                else
                {
                    challengeView.Hidden = true;
                }
            }

            return view;
        }

        /// <summary>
        /// Shared builder for the lifetime and outdoor sections. T picks the row type and U picks
        /// the card type, and the resizing and filling steps match the challenge row.
        /// </summary>
        private UIListViewItem GetAchievementView<T, U>(IReadOnlyList<CareerAchievementData> achievements, int row)
            where T : AchievementsListViewItemBase<U> where U : AchievementView
        {
            if (achievements.IsNullOrEmpty())
                return GetEmptyView();

            var view = GetRecycledItem(AchievementItemRecycleId) as T;

            if (view == null)
            {
                view = Create<T>();
                view.RecycleId = AchievementItemRecycleId;
                view.AutoDestroy = true;
            }

            while (view.Count < columnCount)
            {
                var achievementView = Create<U>(transform);
                achievementView.name = "achievementView";
                view.Add(achievementView);
                view.NeedsLayoutChildren = true;
            }

            while (view.Count > columnCount)
            {
                var achievementView = view.GetLast();
                Destroy(achievementView.gameObject);
                view.Remove(achievementView);
                view.NeedsLayoutChildren = true;
            }

            for (var i = 0; i < columnCount; i++)
            {
                var offset = row * columnCount + i;
                var achievementView = view.Get(i);

                if (offset < achievements.Count)
                {
                    achievementView.Hidden = false;
                    achievementView.Set(achievements[offset]);
                    achievementView.NeedsLayoutChildren = true;

                    // Outdoor cards that show an in-progress achievement skip the click wiring, so
                    // no detail handler is added for them.
                    if (achievementView is not OutdoorAchievementView { ShowsInProgressAchievement: true })
                    {
                        achievementView.OnClick.RemoveAllListeners();
                        achievementView.OnClick.AddListener(() => DisplayDetailedAchievement(achievements[offset]));
                    }
                }
                else
                {
                    achievementView.Hidden = true;
                }
            }

            return view;
        }

        /// <summary>
        /// Reuses a pooled placeholder row when one is available, otherwise creates an
        /// EmptyAchievementsListViewItem.
        /// </summary>
        private UIListViewItem GetEmptyView()
        {
            var view = GetRecycledItem(EmptyItemRecycleId);

            if (view == null)
            {
                view = Create<EmptyAchievementsListViewItem>();
            }

            return view;
        }

        /// <summary>
        /// A placeholder row is 168 + 32 = 200 high and a card row is 376 + 32 = 408 high. The
        /// value 376 equals the card's reference height.
        /// </summary>
        public float GetItemHeight(UIListView listView, int section, int row) => section switch
        {
            1 => (challenges.IsNullOrEmpty() ? 168 : 376) + VerticalSpace,
            2 => (lifetimeAchievements.IsNullOrEmpty() ? 168 : 376) + VerticalSpace,
            3 => (outdoorAchievements.IsNullOrEmpty() ? 168 : 376) + VerticalSpace,
            _ => 0
        };

        public int GetRowCount(UIListView listView, int section) => section switch
        {
            1 => CalculateRowCount(challenges),
            2 => CalculateRowCount(lifetimeAchievements),
            3 => CalculateRowCount(outdoorAchievements),
            _ => 0
        };

        private int CalculateRowCount<T>(IReadOnlyList<T> listOfData)
        {
            // Row count is the ceiling of count / columns, with a minimum of 1 for the
            // placeholder. Example: 15 items in 7 columns gives 15 / 7 = 2.14, so 3 rows.
            return listOfData.IsNullOrEmpty() ? 1 : (int)Math.Ceiling(1f * listOfData.Count() / columnCount);
        }

        public int GetSectionCount(UIListView listView) => 4;

        public void UpdateItem(UIListView listView, int section, int row)
        {
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (SupportLinkButton != null)
            {
                // Places the help icon 8 units right of the outdoor title and centers it
                // vertically on the title.
                SupportLinkButton.Left = OutdoorHeaderView.Label.Right + 8;
                SupportLinkButton.CenterY = OutdoorHeaderView.Label.CenterY;
            }

            // After the base layout, adds 64 to the content height to leave space below the last
            // row.
            Content.Size = new Vector2(Content.Size.x, Content.Size.y + 64);
        }

    }
}
