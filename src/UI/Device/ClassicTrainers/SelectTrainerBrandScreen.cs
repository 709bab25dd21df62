/*
 * A screen with two side-by-side lists under a title bar: trainer brands on one side and that
 * brand's models on the other. Awake adds the controller, and CreateScreen hands it the helper
 * right after creation. Both lists forward row selections to the controller, which fills their
 * data sources and calls back into SetProgress and SetSelectedTrainerBrand. The keyboard and
 * gamepad navigation graph is rebuilt whenever the visible rows of either list change, because its
 * nodes point at those rows.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common;
using PeldaRia.UI.ListView;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Navigation;
using Sydenor.Backend.Device.ClassicTrainers;

namespace Sydenor.UI.Device.ClassicTrainers
{
    public class SelectTrainerBrandScreen : BaseScreen
    {
        /// <summary>
        /// The lists are 393 units tall on Android and 543 elsewhere. Both lists use this value.
        /// </summary>
        private static readonly int listViewHeight =
            UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android ? 393 : 543;

        public UIListView                         BrandsListView  { get; private set; }
        public UIListView                         TrainersListView   { get; private set; }
        public SelectTrainerBrandScreenController Controller         { get; private set; }

        
        private DevicesTitleView titleView;
        private UIView           brandsListHeader;
        private UILabel          brandsListHeaderLabel;
        private UIView           trainersListHeader;
        private UILabel          trainersListHeaderLabel;
        private UIWaitingIndicatorView waitingIndicator;
        private UINavigation           navigation;

        /// <summary>
        /// Expects the controller to exist already, which Awake guarantees before SetTrainer is
        /// called here.
        /// </summary>
        public static SelectTrainerBrandScreen CreateScreen(ClassicTrainerHelper trainerHelper)
        {
            var screen = CreateScreen<SelectTrainerBrandScreen>();
            screen.Controller.SetTrainer(trainerHelper);

            return screen;
        }

        protected override void Awake()
        {
            base.Awake();
            Controller = this.AddComponent<SelectTrainerBrandScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CreateBackgroundImage();
            CloseOnEscape = true;

            titleView = UIRect.Create<DevicesTitleView>(transform, "titleView");
            titleView.SetTitle(I18n.Settings.Get("classicTrainersSelectTrainer"));
            // The title's close button does the same as cancel. If no CancelAction is set, it does
            // nothing.
            titleView.CloseButtonAction = () => Controller.CancelAction?.Invoke();

            brandsListHeader = UIRect.Create<UIView>(transform, "brandsListHeader");
            brandsListHeader.Size = new(447, 73);
            brandsListHeader.BackgroundColor = Colors.Black;
            // Each of the four parts (two headers and two lists) rounds a different one of the
            // four corner slots, so together they form one panel with rounded outer corners.
            brandsListHeader.CornerRadius = new(16, 0, 0, 0);
            brandsListHeaderLabel = LabelFactory.Create(brandsListHeader.transform);
            brandsListHeaderLabel.Color = Colors.White;
            brandsListHeaderLabel.Text = I18n.Settings.Get("classicTrainersTrainerBrand");

            BrandsListView = UIRect.Create<UIListView>(transform, "BrandsListView");
            BrandsListView.Size = new(447, listViewHeight);
            BrandsListView.CornerRadius = new(0, 0, 0, 16);
            BrandsListView.BackgroundColor = Colors.White25;
            BrandsListView.DataSource = new BrandsListViewDataSource();
            // Row taps go to the controller's two-argument BrandSelectionChanged, which indexes
            // the brand data with the row.
            BrandsListView.OnItemSelected.AddListener(Controller.BrandSelectionChanged);
            // Navigation nodes exist only for visible rows, so scrolling either list must rebuild
            // the graph.
            BrandsListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            BrandsListView.SetScrollbarThickness(6);
            ScrollViewFactory.SetStyle(BrandsListView);

            trainersListHeader = UIRect.Create<UIView>(transform, "trainersListHeader");
            trainersListHeader.Size = new(447, 73);
            trainersListHeader.BackgroundColor = Colors.Black;
            trainersListHeader.CornerRadius = new(0, 16, 0, 0);
            trainersListHeaderLabel = LabelFactory.Create(trainersListHeader.transform);
            trainersListHeaderLabel.name = "trainersListHeaderLabel";
            trainersListHeaderLabel.Color = Colors.White;
            trainersListHeaderLabel.Text = I18n.Settings.Get("classicTrainersTrainers");

            TrainersListView = UIRect.Create<UIListView>(transform, "TrainersListView");
            TrainersListView.Size = new(447, listViewHeight);
            TrainersListView.CornerRadius = new(0, 0, 16, 0);
            TrainersListView.BackgroundColor = Colors.White10;
            TrainersListView.DataSource = new TrainersListViewDataSource();
            TrainersListView.OnItemSelected.AddListener(Controller.TrainerSelectionChanged);
            TrainersListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            TrainersListView.SetScrollbarThickness(6);
            ScrollViewFactory.SetStyle(TrainersListView);

            // The spinner covers the brand list while the controller loads the trainer catalogue.
            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>("waitingIndicator");
            waitingIndicator.SetTarget(BrandsListView);

            // Navigation must be added before the first UpdateNavigation, which reads
            // navigation.enabled.
            navigation = this.AddComponent<UINavigation>();
            UpdateNavigation();
        }

        public void SetProgress(bool show)
        {
            if ( show )
            {
                waitingIndicator.Show();
            }
            else
            {
                waitingIndicator.Hide();
            }
        }

        public void SetSelectedTrainerBrand(string brandName)
        {
            // The header becomes the localized format filled with the brand. A null brand is
            // passed to string.Format as is.
            trainersListHeaderLabel.Text = string.Format(I18n.Settings.Get("classicTrainersBrandNameTrainersFormat"), brandName);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Each header's top offset is the title height. Each list sits below its header, at
            // title height plus 73. The brand and trainer elements differ only in the third Layout
            // argument (1 versus 0), which places them as two columns.
            brandsListHeader.Layout(0.5f, 0, 1, 0, 0, titleView.GetHeight(), 0, 0);
            // The label takes the header's size before centring, so the text is centred across the
            // whole header.
            brandsListHeaderLabel.Size = brandsListHeader.Size;
            brandsListHeaderLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

            BrandsListView.Layout(0.5f, 0, 1, 0, 0, titleView.GetHeight() + brandsListHeader.Height, 0, 0);
            
            trainersListHeader.Layout(0.5f, 0, 0, 0, 0, titleView.GetHeight(), 0, 0);
            trainersListHeaderLabel.Size = trainersListHeader.Size;
            trainersListHeaderLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            
            TrainersListView.Layout(0.5f, 0, 0, 0, 0, titleView.GetHeight() + trainersListHeader.Height, 0, 0);
        }
        
        /// <summary>
        /// Builds a grid. The close button is the root. Brand rows form the left column and trainer
        /// rows the right, each linked up and down in order. The first row's Up is the root and the
        /// last row's Down is null. Brand rows go Right to the first trainer, or to the root when
        /// no trainers are visible. Trainer rows go Left to the first brand and Right to the root.
        /// With 3 brands and 2 trainers: brand 2 has Up brand 1, Down null, Right trainer 0, and
        /// trainer 0 has Up root.
        /// </summary>
        private void UpdateNavigation()
        {
            if (!navigation.enabled)
                return;

            // Nodes from the previous build point at rows that may no longer be visible, so all
            // are dropped first.
            navigation.Clear();

            var root = navigation.Add(titleView.CloseButton.ButtonComponent);

            var left = new List<Node>();
            foreach (var item in BrandsListView.VisibleItems)
            {
                var node = navigation.Add(item.SelectableComponent);
                left.Add(node);
            }

            var right = new List<Node>();
            foreach (var item in TrainersListView.VisibleItems)
            {
                var node = navigation.Add(item.SelectableComponent);
                right.Add(node);
            }

            var leftFirst  = left.FirstOrDefault();
            var rightFirst = right.FirstOrDefault();

            // Down from the close button leads to the first brand, or to null while the brand list
            // shows nothing.
            root.Down(leftFirst);

            for (var i = 0; i < left.Count; i++)
            {
                var up    = (i > 0       ? left[i - 1] : root);
                var down  = (i < left.Count - 1 ? left[i + 1] : null);
                left[i].Up(up).Down(down).Right(rightFirst ?? root);
            }

            for (var i = 0; i < right.Count; i++)
            {
                var up    = (i > 0       ? right[i - 1] : root);
                var down  = (i < right.Count - 1 ? right[i + 1] : null);
                right[i].Up(up).Down(down).Left(leftFirst).Right(root);
            }

            // Focus starts on the close button after each rebuild.
            navigation.Default = root;
            navigation.UpdateTopology();
        }
    }
}
