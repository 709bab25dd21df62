/*
 * Splits results list view. It installs its data source in Awake and applies a 6-pixel scrollbar
 * and the shared scroll style in Initialize.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Spectator.SplitsResults
{
    public class SplitResultsListView : UIListView
    {
        protected override void Awake()
        {
            base.Awake();
            DataSource = new SplitResultsListDataSource();
        }

        protected override void Initialize()
        {
            base.Initialize();
            SetScrollbarThickness(6);
            ScrollViewFactory.SetStyle(this);
        }
    }
}
