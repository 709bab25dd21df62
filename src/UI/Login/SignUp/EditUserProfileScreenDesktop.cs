/*
 * Adds keyboard and controller navigation to the desktop profile form by rebuilding a graph of
 * navigation nodes whenever the visible controls change. Initialize subscribes to the countries
 * list's visible-items event and creates the UINavigation component, Start builds the first graph,
 * and HideCountries deselects and rebuilds after switching between the form and the list.
 * UpdateNavigation builds one of two graphs. When the countries list is hidden it links the form
 * fields top to bottom, with the three date dropdowns forming a row. Otherwise it builds list
 * navigation over the country items.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using PeldaRia.UI;
using PeldaRia.Utils;
using System.Linq;
using UnityEngine;

namespace Sydenor.UI.Login.SignUp
{
    /// <summary>
    /// Desktop version of the EditUserProfileScreenBase with added navigator to enable controller/keyboard controls.
    /// </summary>
    public class EditUserProfileScreenDesktop : EditUserProfileScreenDesktopNoNavigation
    {
        /// <summary>
        /// Holds the node graph for whichever view is showing; UpdateNavigation clears it and fills
        /// it again on every call.
        /// </summary>
        private UINavigation navigation;

        protected override void Initialize()
        {
            base.Initialize();
            countriesListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            navigation = this.AddComponent<UINavigation>();
        }

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        public override void HideCountries(bool hide = true)
        {
            base.HideCountries(hide);
            // Deselects first so the selection is not left on a node from the graph that
            // UpdateNavigation is about to clear.
            navigation.Deselect();
            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            // When the component is disabled no rebuild happens, and whatever graph was built last
            // stays in place.
            if (!navigation.enabled)
            {
                return;
            }

            // Clearing first means every call builds the graph from nothing, so links from the
            // other view never survive a switch.
            navigation.Clear();

            if (countriesListView.Hidden)
            {
                Node userNameInputNode = navigation.Add(userNameInput.InputFieldComponent);
                Node genderToggleBarNode = navigation.Add(genderToggleBar.SelectableComponent);
                Node unitsToggleBarNode = navigation.Add(unitsToggleBar.SelectableComponent);
                Node weightInputNode = navigation.Add(weightInput.InputFieldComponent);
                Node dayDropdowNode = navigation.Add(dateOfBirthPicker.DayDropdown.ButtonComponent);
                Node monthDropdowNode = navigation.Add(dateOfBirthPicker.MonthDropdown.ButtonComponent);
                Node yearDropdowNode = navigation.Add(dateOfBirthPicker.YearDropdown.ButtonComponent);
                Node countrySelectionButtonNode = navigation.Add(countrySelectionButton.ButtonComponent);
                Node continueButtonNode = navigation.Add(ContinueButton.ButtonComponent);
                // The fill button is optional; its node stays null when GetFillButton returns
                // nothing, and the null-conditional call below then skips the link.
                Node fillButtonNode = null;

                UIButton fillButton = GetFillButton();
                if (fillButton)
                {
                    fillButtonNode = navigation.Add(fillButton.ButtonComponent);
                }

                fillButtonNode?.Down(userNameInputNode);

                userNameInputNode.Down(genderToggleBarNode).Up(fillButtonNode);
                genderToggleBarNode.Up(userNameInputNode).Down(unitsToggleBarNode);
                unitsToggleBarNode.Up(genderToggleBarNode).Down(weightInputNode);
                weightInputNode.Up(unitsToggleBarNode).Down(dayDropdowNode);

                // The day, month and year dropdowns form one row: left and right move between
                // neighbours, and each of them goes up to the weight field and down to the country
                // button.
                dayDropdowNode.Right(monthDropdowNode).Up(weightInputNode).Down(countrySelectionButtonNode);
                monthDropdowNode.Left(dayDropdowNode).Right(yearDropdowNode).Up(weightInputNode).Down(countrySelectionButtonNode);
                yearDropdowNode.Left(monthDropdowNode).Up(weightInputNode).Down(countrySelectionButtonNode);

                // Moving up from the country button always lands on the day dropdown, whichever
                // dropdown was used to reach it.
                countrySelectionButtonNode.Up(dayDropdowNode).Down(continueButtonNode);
                continueButtonNode.Up(countrySelectionButtonNode);

                navigation.Default = userNameInputNode;
            }
            else
            {
                // Only the list nodes from the returned tuple are used. With no visible items the
                // method returns before UpdateTopology, so the graph stays empty after the Clear
                // above.
                var (list, _, _) = NavigationNodesFactory.GetListNodes(navigation, countriesListView);
                if (list.IsNullOrEmpty())
                {
                    return;
                }

                NavigationNodesFactory.CreateListNavigation(list);
                navigation.Default = list.First();
            }

            // Runs once, after all links are set, for both the form graph and a non-empty list
            // graph.
            navigation.UpdateTopology();
        }
    }
}
