/*
 * Dialog listing split results: a title bar, a vertical stack of pooled result rows, a "my result"
 * header, and the user's own row pinned to the bottom. SetResults reuses or creates one row per
 * entry, destroys the surplus, fills the user's row and then requests a layout. LayoutChildren
 * sizes the stack and the dialog from the row count and places the parts top to bottom.
 * ResultsDialogController, added in Awake, prepares the list passed in.
 */
using Sydenor.Backend.Route.Detail;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.Dialog.Results
{
    public class ResultsDialog : BaseDialog
    {
        private const int DialogHeight = 115;
        public ResultsDialogController Controller { get; private set; }

        private UIView titleView;
        private UILabel titleLabel;
        private UIView myResultView;
        private UILabel myResultLabel;
        private UIRect resultsView;
        private ResultView userResultView;

        /// <summary>
        /// Pool of rows inside resultsView, reused across SetResults calls, in the same order as
        /// the results.
        /// </summary>
        private readonly List<ResultView> resultViews = new List<ResultView>();

        protected override void Awake()
        {
            base.Awake();
            Controller = this.AddComponent<ResultsDialogController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Black25;

            titleView = UIRect.Create<UIView>(transform);
            titleView.name = "titleView";
            titleView.Size = new Vector2(368, 35);
            titleView.BackgroundColor = Colors.Black;

            titleLabel = LabelFactory.Create(titleView.transform, 16, Fonts.WorkSansBlack);
            titleLabel.name = "titleLabel";
            titleLabel.Size = new Vector2(368, 35);
            titleLabel.Color = Colors.White;
            titleLabel.Text = I18n.Training.Get("resultsResultsDialogTitleLabel");

            resultsView = UIRect.Create<UIRect>(transform);
            resultsView.Width = 368;
            // The layout group stacks the row children vertically, so the rows are never
            // positioned by hand.
            resultsView.AddComponent<VerticalLayoutGroup>();

            myResultView = UIRect.Create<UIView>(transform);
            myResultView.name = "myResultView";
            myResultView.Size = new Vector2(368, 35);
            myResultView.BackgroundColor = Colors.Black;

            myResultLabel = LabelFactory.Create(myResultView.transform, 16, Fonts.WorkSansBlack);
            myResultLabel.name = "myResultLabel";
            myResultLabel.Size = new Vector2(368, 35);
            myResultLabel.Color = Colors.White;
            myResultLabel.Text = I18n.Training.Get("resultsResultsDialogMyResultLabel");

            userResultView = UIRect.Create<ResultView>(transform);

            MaskChildren = true;
        }

        protected override UIButton CreateMainButton(Transform parent)
        {
            return null;
        }

        protected override Vector2 GetDialogSize()
        {
            return new Vector2(368, DialogHeight);
        }

        /// <summary>
        /// results must hold at least one entry, since every time gap is measured against
        /// results[0], which is the fastest when the controller has sorted the list.
        /// </summary>
        public void SetResults(List<UserSplitResultData> results, UserSplitResultData userResult, Color userColor)
        {
            for (int i = 0; i < results.Count; i++)
            {
                UpdateResultView(results, userResult, userColor, i);
            }

            DestroyUnusedViews(results.Count);

            // The user's own row shows userResult.Position, while the rows above are numbered by
            // list index, and its background is always blue.
            userResultView.Set(Colors.Blue, userResult.Position, userColor, userResult.UserAvatarUrl,
                userResult.NameLong, userResult.Time.TotalSeconds, userResult.Time.TotalSeconds - results[0].Time.TotalSeconds);

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Each row is 44 high, matching ResultView's height, so five rows make 220 and the
            // dialog becomes 35 + 220 + 35 + 44 = 334 high.
            resultsView.Height = resultsView.transform.childCount * 44;
            Height = titleView.Height + resultsView.Height + myResultView.Height + userResultView.Height;

            titleView.Layout(0.5f, 0f, 0.5f, 0f, 0, 0, 0, 0);
            titleLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

            resultsView.Layout(0.5f, 0f, 0.5f, 0f, 0, titleView.Height, 0, 0);

            myResultView.Layout(0.5f, 0f, 0.5f, 0f, 0, titleView.Height + resultsView.Height, 0, 0);
            myResultLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

            // This row is anchored to the bottom edge, so the user's row stays at the foot of the
            // dialog whatever the stack height.
            userResultView.Layout(0.5f, 1f, 0.5f, 1f, 0, 0, 0, 0);
        }

        private void UpdateResultView(IReadOnlyList<UserSplitResultData> results, UserSplitResultData userResult, Color userColor, int index)
        {
            ResultView resultView = GetResultsView(index);
            UserSplitResultData data = results[index];
            // Rows are matched to the user with ==. The user's row is blue and takes the given
            // color, while the others alternate between two blacks and cycle through RiderColors
            // by index.
            bool isUser = data == userResult;
            var backgroundColor = data == userResult ? Colors.Blue : index % 2 == 0 ? Colors.Black25 : Colors.Black50;
            Color avatarColor = isUser ? userColor : Colors.RiderColors[index % Colors.RiderColors.Length];
            double time = data.Time.TotalSeconds;
            double timeDiff = time - results[0].Time.TotalSeconds;

            resultView.Set(backgroundColor, index + 1, avatarColor, data.UserAvatarUrl, data.NameLong, time, timeDiff);
        }

        private ResultView GetResultsView(int index)
        {
            // Rows are created only when the pool runs short, and they are parented to resultsView
            // so the layout group stacks them.
            if (index < resultViews.Count)
            {
                return resultViews[index];
            }

            var newView = UIRect.Create<ResultView>(resultsView.transform);
            resultViews.Add(newView);
            return newView;
        }

        private void DestroyUnusedViews(int usedCount)
        {
            // Removes rows from the end until only usedCount remain, destroying their GameObjects.
            while (resultViews.Count > usedCount)
            {
                var lastIndex = resultViews.Count - 1;
                Destroy(resultViews[lastIndex].gameObject);
                resultViews.RemoveAt(lastIndex);
            }
        }
    }
}
