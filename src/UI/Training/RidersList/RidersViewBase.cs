using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.Backend.User;
using PeldaRia.Core;
using PeldaRia.Graphics;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.Dropdown;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UI;


namespace Sydenor.UI.Training.RidersList
{
    /// <summary>
    /// Base for the riders panel: a search field, a gender filter dropdown, a follow-leader switch,
    /// a header and the rider list. Subclasses supply only the view height.
    /// </summary>
    public abstract class RidersViewBase : UIView
    {
        private const string SearchIconPath = "Images/Icons/search";
        public List<RiderWrapper> AllRiders = new List<RiderWrapper>();
        public bool FollowLeaderSwitchEnabled;
        public RidersListView RidersListView { get; private set; }
        public UIInputField SearchInputField { get; private set; }
        public UIDropdown GenderFilterSelectionDropdown { get; private set; }
        public UISwitch FollowLeaderSwitch { get; private set; }

        private UIImage searchIcon;
        private UILabel followLeaderLabel;

        private RidersListHeaderView listHeaderView;
        private GenderFilter genderFilter;
        private RidersViewController controller;
        /// <summary>
        /// Walks up the hierarchy on every read. Outside a BaseScreen the scale is 1, so the views
        /// fall back to their unscaled heights.
        /// </summary>
        public float ScreenScale
        {
            get
            {
                BaseScreen parentScreen = GetComponentInParent<BaseScreen>();
                if (parentScreen != null) return parentScreen.ScreenScale;
                else return 1.0f;
            }
        }

        protected override void Awake()
        {      
            // The controller is added in Awake, before Initialize builds the child views.
            controller = AddComponent<RidersViewController>();
            
            this.GetAnalytics().GetElementDisplayEvent("RidersView").SendAsync().AsyncCall();
        }

        protected override void Initialize() {
            base.Initialize();
            // The panel itself does not catch raycasts, so only its child controls take input.
            RaycastTarget = false;

            SearchInputField = InputFieldFactory.Create(transform, InputFieldSize.Plain, TextAnchor.MiddleLeft);
            SearchInputField.name = "SearchInputField";
            SearchInputField.BackgroundColor = Colors.Black;
            SearchInputField.Placeholder.Color = Colors.White;
            SearchInputField.Label.Color = Colors.White;
            SearchInputField.AlwaysShowPlaceholder = false;
            SearchInputField.LeftInset = 45;
            searchIcon = UIRect.Create<UIImage>(SearchInputField.transform);
            searchIcon.Sprite = Resources.Load<Sprite>(SearchIconPath);
            searchIcon.Size = new Vector2(21, 23);
            
            GenderFilterSelectionDropdown = DropdownFactory.Create(transform, "GenderFilterSelectionDropdown");
            // The item order must match the GenderFilter values, because the selected index is
            // cast straight to GenderFilter.
            GenderFilterSelectionDropdown.SetItems(new []{I18n.General.Get("allLabel"),
                I18n.General.Get("menLabel"),
                I18n.General.Get("womenLabel")});
            GenderFilterSelectionDropdown.OnValueChanged.AddListener(GenderFilterSelectionChanged);

            FollowLeaderSwitch = ToggleFactory.CreateSwitch(transform, "FollowLeaderSwitch");
            FollowLeaderSwitch.Active = false;
            
            followLeaderLabel = LabelFactory.Create(transform);
            followLeaderLabel.name = "followLeaderLabel";
            followLeaderLabel.Text = I18n.Other.Get("spectatorFollowLeaderLabel");
            followLeaderLabel.Color = Colors.White;
            followLeaderLabel.TrimSize();
            followLeaderLabel.Active = false;
            
            listHeaderView = CreateHeader();
            
            RidersListView = UIRect.Create<RidersListView>(transform, "RidersListView");
            // These are lambdas so the list reads the current filter and scale each time, not the
            // values at creation.
            RidersListView.GetGenderFilterFunc = () => genderFilter;
            RidersListView.GetScreenScaleFunc = () => ScreenScale;
            
            // Only two corners are rounded, and MaskChildren clips the list rows to that shape.
            CornerRadius = new Vector4(0, 0, 16, 16);
            MaskChildren = true;
            SearchInputField.PlaceholderText = I18n.Training.Get("findRiderSearchInputPlaceholderText");
        }
        
        private RidersListHeaderView CreateHeader() {
            return UIRect.Create<RidersListHeaderView>(transform);
        }

        public  abstract float GetViewHeight();

        private void GenderFilterSelectionChanged(int index)
        {
            // A list reload follows so that rows are rebuilt, not just refreshed, when the
            // filtered set changes.
            genderFilter = (GenderFilter)index;
            ReloadRidersList(AllRiders);
        }

        /// <summary>
        /// This keeps the current rows and refreshes their contents; use ReloadRidersList when the
        /// rider set itself changes.
        /// </summary>
        public void UpdateVisibleRiders()
        {
            SetRidersData(AllRiders);
            RidersListView.UpdateVisibleItems();
        }
        
        public void ReloadRidersList(List<RiderWrapper> riders)
        {
            // The caller's list is stored by reference, and later filter changes reapply to it.
            AllRiders = riders;
            SetRidersData(AllRiders);
            RidersListView.ReloadData();
        }

        /// <summary>
        /// Any filter value other than Men or Women, such as All, passes every rider through. A
        /// filtered list is a new list, so AllRiders is never changed.
        /// </summary>
        private void SetRidersData(List<RiderWrapper> riders)
        {
             switch (genderFilter)
            {
                case GenderFilter.Men:
                    riders = riders.Where(r => r.Gender == UserGender.Male).ToList();
                    break;
                case GenderFilter.Women:
                    riders = riders.Where(r => r.Gender == UserGender.Female).ToList();
                    break;
            }

            // Data is assigned only when the list uses a RidersListDataSource; any other data
            // source is left untouched.
            if (RidersListView.DataSource is RidersListDataSource lvds)
            {
                lvds.Data = riders;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // OnEnable can run before Initialize has created the controls, so null checks guard
            // that first call.
            if (FollowLeaderSwitch != null)
            {
                FollowLeaderSwitch.Active = FollowLeaderSwitchEnabled;
                // The label follows the switch, so both show or hide together, controlled by
                // FollowLeaderSwitchEnabled.
                followLeaderLabel.Active = FollowLeaderSwitch.Active;
            }

            if (GenderFilterSelectionDropdown != null)
            {
                // Each time the panel is enabled the dropdown goes back to its first item.
                GenderFilterSelectionDropdown.SelectedIndex = 0;
            }
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            SearchInputField.Top = 41;
            searchIcon.Layout(0, 0.5f, 0, 0.5f, 10, 0, 0, 0);
            GenderFilterSelectionDropdown.CenterY = SearchInputField.CenterY;
            GenderFilterSelectionDropdown.Left = SearchInputField.Right + 20;
            FollowLeaderSwitch.CenterY = SearchInputField.CenterY;
            FollowLeaderSwitch.Left = GenderFilterSelectionDropdown.Right + 20;
            followLeaderLabel.Left = FollowLeaderSwitch.Right + 10;
            listHeaderView.Size = new Vector2(Size.x, 45);
            listHeaderView.Top = 95;
            // The 140 subtracted here is roughly header top 95 plus header height 45, so the list
            // fills the rest of the view height. For example, 643 minus 140 gives 503.
            RidersListView.Size= new Vector2(Size.x, GetViewHeight() - 140);
            RidersListView.Top = listHeaderView.Bottom;
            // This is set after the switch has been positioned, because it depends on the switch's
            // CenterY.
            followLeaderLabel.CenterY = FollowLeaderSwitch.CenterY;
        }
    }

    public class RidersViewController : BaseViewController
    {
    }
}
