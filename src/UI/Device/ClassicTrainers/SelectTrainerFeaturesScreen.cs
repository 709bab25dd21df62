/*
 * Builds a two-column setup screen for a classic trainer. The left list shows its features and the
 * right list shows the values for whichever feature is selected, each under a black header, with
 * back and continue buttons and a waiting indicator. The screen's logic lives in the
 * SelectTrainerFeaturesScreenController added in Awake. Selections in either list go to that
 * controller, and it calls back into SetProgress, SetSelectedFeature, SetSelectedTrainerName and
 * FeaturesSelected. Whenever either list's visible rows change, the directional navigation graph
 * is rebuilt from scratch. Screens should be made through the static CreateScreen so that the
 * trainer is handed to the controller immediately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.UI.Device.ClassicTrainers
{
    public class SelectTrainerFeaturesScreen : BaseScreen
    {
        private DevicesTitleView titleView;
        private UIView featuresListHeader;
        private UILabel featuresListHeaderLabel;
        private UIView levelsListHeader;
        private UILabel levelsListHeaderLabel;
        private UIButton backButton;
        private UIButton continueButton;
        /// <summary>
        /// Computed once when the class is first used: 393 on mobile and 543 otherwise. Both lists
        /// use this height.
        /// </summary>
        private static readonly int listViewHeight = UIScreenUtil.Platform() == PlatformType.Mobile ? 393 : 543;

        private UIWaitingIndicatorView waitingIndicator;
        private UINavigation navigation;

        public SelectTrainerFeaturesScreenController Controller { get; private set; }

        public UIListView FeaturesListView { get; private set; }
        public UIListView LevelsListView { get; private set; }

        /// <summary>
        /// This relies on Awake having already added Controller by the time the generic
        /// CreateScreen returns, since SetTrainer is called on it straight away.
        /// </summary>
        public static SelectTrainerFeaturesScreen CreateScreen(Backend.Device.ClassicTrainers.ClassicTrainerHelper trainerHelper)
        {
            var screen = CreateScreen<SelectTrainerFeaturesScreen>();
            screen.Controller.SetTrainer(trainerHelper);
            return screen;
        }

        protected override void Awake()
        {
            base.Awake();

            // Initialize hooks list and button events to Controller methods, so Controller has to
            // exist before that happens.
            Controller = this.AddComponent<SelectTrainerFeaturesScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CreateBackgroundImage();

            CloseOnEscape = true;

            titleView = Create<DevicesTitleView>(transform, "titleView");
            titleView.CloseButtonAction = Close;

            featuresListHeader = Create<UIView>(transform, "featuresListHeader");
            featuresListHeader.Size = new Vector2(447f, 73f);
            featuresListHeader.BackgroundColor = Colors.Black;
            // Each header and each list rounds only one corner, and all four use a different
            // component of the vector. As a result the two columns together form one panel with
            // rounded outer corners.
            featuresListHeader.CornerRadius = new Vector4(16f, 0f, 0f, 0f);

            featuresListHeaderLabel = LabelFactory.Create(featuresListHeader.transform, 25, FontTypeFace.Proportional);
            featuresListHeaderLabel.name = "featuresListHeaderLabel";
            featuresListHeaderLabel.Color = Colors.White;
            featuresListHeaderLabel.Text = I18n.Settings.Get("classicTrainersSetupTrainer");

            FeaturesListView = Create<UIListView>(transform, "FeaturesListView");
            FeaturesListView.Size = new Vector2(447f, listViewHeight);
            FeaturesListView.CornerRadius = new Vector4(0f, 0f, 0f, 16f);
            FeaturesListView.BackgroundColor = Colors.White25;
            // The controller casts DataSource back to FeaturesListViewDataSource and
            // LevelsListViewDataSource to read and replace their Data, so these exact types are
            // required.
            FeaturesListView.DataSource = new FeaturesListViewDataSource();
            FeaturesListView.OnItemSelected.AddListener(Controller.FeatureSelectionChanged);
            // Scrolling or reloading changes which rows exist as views, and only visible rows get
            // navigation nodes, so the graph must be rebuilt each time.
            FeaturesListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            FeaturesListView.SetScrollbarThickness(6);
            ScrollViewFactory.SetStyle(FeaturesListView);

            levelsListHeader = Create<UIView>(transform, "levelsListHeader");
            levelsListHeader.Size = new Vector2(447f, 73f);
            levelsListHeader.BackgroundColor = Colors.Black;
            levelsListHeader.CornerRadius = new Vector4(0f, 16f, 0f, 0f);

            levelsListHeaderLabel = LabelFactory.Create(levelsListHeader.transform, 25, FontTypeFace.Proportional);
            levelsListHeaderLabel.name = "levelsListHeaderLabel";
            levelsListHeaderLabel.Color = Colors.White;
            levelsListHeaderLabel.Text = I18n.Settings.Get("classicTrainersResistanceLevel");

            LevelsListView = Create<UIListView>(transform, "LevelsListView");
            LevelsListView.Size = new Vector2(447f, listViewHeight);
            LevelsListView.CornerRadius = new Vector4(0f, 0f, 16f, 0f);
            LevelsListView.BackgroundColor = Colors.White25;
            LevelsListView.DataSource = new LevelsListViewDataSource();
            LevelsListView.OnItemSelected.AddListener(Controller.FeatureValueSelectionChanged);
            LevelsListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            LevelsListView.SetScrollbarThickness(6);
            ScrollViewFactory.SetStyle(LevelsListView);


            // Both buttons are parented to FeaturesListView, so their placement in LayoutChildren
            // is relative to that list rather than to the screen.
            backButton = ButtonFactory.CreateOrange(
                FeaturesListView.transform,
                I18n.General.Get("backButton").ToUpper(),
                null,
                ButtonSize.Plain,
                ButtonStyle.Plain
            );
            backButton.name = "backButton";
            backButton.OnClick.AddListener(Controller.NavigateBack);

            continueButton = ButtonFactory.CreateGreen(
                FeaturesListView.transform,
                I18n.General.Get("continueButton").ToUpper(),
                null,
                ButtonSize.Plain,
                ButtonStyle.Plain
            );
            continueButton.name = "continueButton";
            continueButton.OnClick.AddListener(Controller.Continue);
            // Continue stays disabled until the controller calls FeaturesSelected. Nothing in this
            // class disables it again.
            continueButton.Interactable = false;

            waitingIndicator = Create<UIWaitingIndicatorView>("waitingIndicator");
            waitingIndicator.SetTarget(FeaturesListView);

            // UpdateNavigation reads the navigation component, so it runs only once the component
            // has been added.
            navigation = this.AddComponent<UINavigation>();
            UpdateNavigation();
        }

        public void SetProgress(bool show)
        {
            if (show)
                waitingIndicator.Show();
            else
                waitingIndicator.Hide();
        }

        public void SetSelectedFeature(string featureName)
        {
            // The right-hand header shows the name of the chosen feature in place of its initial
            // localized caption.
            levelsListHeaderLabel.Text = featureName;
        }

        public void SetSelectedTrainerName(string trainerName)
        {
            titleView.SetTitle(trainerName);
        }

        public void FeaturesSelected()
        {
            continueButton.Interactable = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The two headers and the two lists share an x anchor of .5 and differ only in the
            // third argument (1 versus 0), which places the columns on either side of the centre.
            // Vertically, each header sits below the title, and each list is offset by the title
            // height plus its header's height.
            featuresListHeader.Layout(.5f, 0f, 1f, 0f, 0f, titleView.GetHeight());
            featuresListHeaderLabel.Size = featuresListHeader.Size;
            featuresListHeaderLabel.Layout(.5f, .5f, .5f, .5f);
            FeaturesListView.Layout(.5f, 0f, 1f, 0f, 0f, titleView.GetHeight() + featuresListHeader.Height);

            levelsListHeader.Layout(.5f, 0f, 0f, 0f, 0f, titleView.GetHeight());
            levelsListHeaderLabel.Size = levelsListHeader.Size;
            levelsListHeaderLabel.Layout(.5f, .5f, .5f, .5f);
            LevelsListView.Layout(.5f, 0f, 0f, 0f, 0f, titleView.GetHeight() + levelsListHeader.Height);

            // The back and continue buttons are inset 24 units into the bottom-left and
            // bottom-right corners of their parent list.
            backButton.Layout(0f, 1f, 0f, 1f, 24f, 0f, 0f, 24f);
            continueButton.Layout(1f, 1f, 1f, 1f, 0f, 0f, 24f, 24f);
        }

        private void UpdateNavigation()
        {
            // When navigation is disabled no rebuild happens. Re-enabling it does not rebuild the
            // graph by itself.
            if (!navigation.enabled)
            {
                return;
            }

            // Every call clears the graph and re-adds all nodes, so links from an earlier call
            // never survive.
            navigation.Clear();

            var closeButton = navigation.Add(titleView.CloseButton.ButtonComponent);
            var back = navigation.Add(backButton.ButtonComponent);
            var cont = navigation.Add(continueButton.ButtonComponent);

            // Nodes are created only for visible rows, so rows scrolled out of view cannot receive
            // focus.
            List<Node> featureNodes = new List<Node>();

            foreach (UIListViewItem item in FeaturesListView.VisibleItems)
            {
                Node node = navigation.Add(item.SelectableComponent);
                featureNodes.Add(node);
            }

            List<Node> valueNodes = new List<Node>();

            foreach (UIListViewItem item in LevelsListView.VisibleItems)
            {
                Node node = navigation.Add(item.SelectableComponent);
                valueNodes.Add(node);
            }

            Node firstFeatureNode = featureNodes.FirstOrDefault();
            Node firstValueNode = valueNodes.FirstOrDefault();

            // If the features list has no visible rows, firstFeatureNode is null and is passed on
            // as is.
            closeButton.Down(firstFeatureNode);

            // For two feature rows F0 and F1: F0 goes up to close and down to F1, while F1 goes up
            // to F0 and down to continue. Both rows go right to the first value row.
            for (int i = 0; i < featureNodes.Count; i++)
            {
                Node previous = i > 0 ? featureNodes[i - 1] : closeButton;
                Node next = i < featureNodes.Count - 1 ? featureNodes[i + 1] : cont;
                Node rightNode = firstValueNode;

                featureNodes[i].Up(previous).Down(next).Right(rightNode);
            }

            // The last value row has no down link. Every value row goes left to the first feature
            // row (not the row beside it) and right to the close button.
            for (int i = 0; i < valueNodes.Count; i++)
            {
                Node previous = i > 0 ? valueNodes[i - 1] : closeButton;
                Node next = i < valueNodes.Count - 1 ? valueNodes[i + 1] : null;
                Node leftNode = firstFeatureNode;
                Node rightNode = closeButton;

                valueNodes[i].Up(previous).Down(next).Left(leftNode).Right(rightNode);
            }

            // Moving down from either bottom button wraps to the close button, which is also where
            // focus starts.
            cont.Up(firstFeatureNode).Left(back).Right(firstValueNode).Down(closeButton);
            back.Up(firstFeatureNode).Right(cont).Down(closeButton);

            navigation.Default = closeButton;

            navigation.UpdateTopology();
        }
    }
}
