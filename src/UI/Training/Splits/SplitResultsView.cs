/*
 * Hosts the split panel and a grid of result rows across the width of the screen.
 * SplitResultsViewController is added in Awake and drives it. The controller supplies the UI scale
 * and unit system, and fills rows by index through SetResultView and RemoveResults. Update
 * recalculates each frame how many three-row columns fit, and the controller reads that as
 * ResultColumns to cap the row count. LayoutChildren puts the current split panel at the left and
 * sizes the results panel to fill the rest.
 */
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.Splits
{
    public class SplitResultsView : UIView
    {
        public const int ResultsPerColumn = 3;
        protected const int inset = 10;
        protected const int height = 95;
        protected SplitPanelViewBase splitPanelView;
        protected UIRect resultsPanel;
        GridLayoutGroup resultsLayout;

        /// <summary>
        /// Always at least 1 after the first Update. Before that it is 0, which makes the
        /// controller's row limit 0.
        /// </summary>
        public int ResultColumns { get; protected set; }

        public SplitResultsViewController Controller { get; private set; }

        /// <summary>
        /// Counts children of the grid, including ones destroyed this frame, because Unity removes
        /// destroyed objects only at the end of the frame.
        /// </summary>
        public int DisplayedResults => resultsLayout.transform.childCount;

        /// <summary>
        /// The screen width is divided by the UI scale to get unscaled units, less an inset on each
        /// side. The height is fixed at the split panel's 95.
        /// </summary>
        Vector2 GetSize() => new Vector2(Screen.width / UIUtils.GetScale(Controller.SettingsLocal.UIScale) - inset * 2 / UIUtils.GetScale(Controller.SettingsLocal.UIScale), height);

        protected override void Awake()
        {
            base.Awake();
            // The controller is added here, in Awake, so it exists before Initialize and GetSize
            // read its SettingsLocal.
            Controller = AddComponent<SplitResultsViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();		
            RaycastTarget = false;
            Size = GetSize();

            resultsPanel = Create<UIRect>(transform);
            resultsLayout = resultsPanel.AddComponent<GridLayoutGroup>();
            resultsLayout.cellSize = new Vector2(311, 29);
            resultsLayout.spacing = new Vector2(4, 4);
            resultsLayout.startCorner = GridLayoutGroup.Corner.UpperLeft;
            // Rows fill top to bottom, three to a column because of the fixed row count, and then
            // move to the next column.
            resultsLayout.startAxis = GridLayoutGroup.Axis.Vertical;
            resultsLayout.childAlignment = TextAnchor.UpperLeft;
            resultsLayout.constraint = GridLayoutGroup.Constraint.FixedRowCount;
            resultsLayout.constraintCount = ResultsPerColumn;
        }

        protected override void Update ()
        {
            base.Update ();
            CalculateResultsColumnsCount();
        }

        /// <summary>
        /// With scale 1 and Width 1000: column 1 gives 622, column 2 gives 933, and column 3 gives
        /// 1244, which stops the loop. That leaves 2 columns.
        /// </summary>
        void CalculateResultsColumnsCount ()
        {
            var column = 1;
            while (CalculateResultsWidth(column) < Width * UIUtils.GetScale(Controller.SettingsLocal.UIScale))
            {
                column += 1;
            }
            ResultColumns = Mathf.Max(column - 1, 1);
        }

        float CalculateResultsWidth (int columns)
        {	
            // This equals (columns + 1) × 311 × scale, so one cell width more than the columns
            // themselves is always counted.
            return 311 * UIUtils.GetScale(Controller.SettingsLocal.UIScale) + columns * 311  * UIUtils.GetScale(Controller.SettingsLocal.UIScale);
        }

        SplitResultView AddResultView()
        {
            return Create<SplitResultView>(resultsPanel.transform);
        }

        /// <summary>
        /// An index past the last child does not create a row at that index; it appends one at the
        /// end. Callers therefore fill indices in order from 0.
        /// </summary>
        SplitResultView GetResultView (int index)
        {
            if (index <= resultsLayout.transform.childCount - 1)
            {
                return resultsLayout.transform.GetChild(index).GetComponent<SplitResultView>();
            }
            return AddResultView();
        }

        public void SetResultView (int index, int rank, Color riderColor, string avatarUrl, string riderName, double time, double leaderTime, bool mainRider = false, bool leader = false)
        {
            GetResultView (index).Set(rank, riderColor, avatarUrl, riderName, time, leaderTime, mainRider, leader);
        }

        void RemoveResultView(int index)
        {
            if (index >= resultsLayout.transform.childCount)
            {
                return;
            }
            Destroy(resultsLayout.transform.GetChild(index).gameObject);
        }

        /// <summary>
        /// A new approaching panel is created only when there is none or the current one is the
        /// on-split panel. Otherwise only the remaining distance is refreshed.
        /// </summary>
        public void UpdateApproachingSplitPanel(string splitName, double splitDistance, double mainRiderDistance)
        {
            if (splitPanelView == null || splitPanelView is OnSplitPanelView)
            {
                splitPanelView = Create<ApproachingSplitPanelView>(transform);
                (splitPanelView as ApproachingSplitPanelView).Set(splitName, splitDistance, Controller.UnitSystem);
                NeedsLayoutChildren = true;
                return;
            }
            (splitPanelView as ApproachingSplitPanelView).UpdatePanel(mainRiderDistance, Controller.UnitSystem);
        }

        /// <summary>
        /// The destroy call assumes a split panel already exists, which UpdateApproachingSplitPanel
        /// normally provides.
        /// </summary>
        public void ShowOnSplitPanel(string splitName, string riderName, int riderRank, double riderTime)
        {
            Destroy(splitPanelView.gameObject);
            splitPanelView = Create<OnSplitPanelView>(transform);
            (splitPanelView as OnSplitPanelView).Set(splitName, riderName, riderRank, riderTime);
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Removes the last count rows. Because Destroy is deferred, childCount stays the same
        /// during the loop, so the indices step down from the end. A count of zero or less does
        /// nothing.
        /// </summary>
        public void RemoveResults (int count)
        {
            for (var i = 0; i < count; i ++)
            {
                RemoveResultView(resultsLayout.transform.childCount - 1 - i);
            }
        }

        protected override void LayoutChildren ()
        {
            base.LayoutChildren ();
            Size = GetSize();
            if (splitPanelView != null)
            {
                splitPanelView.Layout (0, 0, 0, 0);
                // The split panel width plus the inset are divided by the UI scale, while Width is
                // used as is, so the results panel takes the remaining unscaled width.
                resultsPanel.Size = new Vector2(Width - (splitPanelView.Width / UIUtils.GetScale(Controller.SettingsLocal.UIScale) + inset / UIUtils.GetScale(Controller.SettingsLocal.UIScale)), height);
                resultsPanel.Layout (0, 0, 0, 0, splitPanelView.Width + inset, 0);
            }
        }
    }
}
