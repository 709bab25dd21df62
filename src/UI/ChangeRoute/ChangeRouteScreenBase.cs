/*
 * Builds the route-change screen from a title bar, a category strip, a search field, a sort filter
 * and a route list. It wires their callbacks to a ChangeRouteScreenController that Awake adds.
 * Initialize creates the children and then gives the categories and route list controllers to the
 * screen controller, so controller calls that forward to them only work after Initialize has run.
 * The back, search and cancel buttons and the escape key toggle search mode. Toggling swaps the
 * search and cancel buttons and the search field and category strip. It then either reloads the
 * selected category's routes or clears the list and searches the current text. Subclasses supply
 * the route list view and may change the vertical spacing.
 */
namespace Sydenor.UI.ChangeRoute
{
    using System.Collections;
    using Sydenor.Backend.Route;
    using Sydenor.Backend.User.Settings;
    using Sydenor.UI.ChangeRoute.Categories;
    using Sydenor.UI.ChangeRoute.Filter;
    using Sydenor.UI.ChangeRoute.Routes;
    using Sydenor.UI.Common;
    using Sydenor.UI.Common.Navigation;
    using Sydenor.UI.Common.Screens;
    using PeldaRia.UI;
    using PeldaRia.UI.Util;
    using UnityEngine;
    using Node = Sydenor.UI.Common.Navigation.Node;

    /// <summary>
    /// Subclasses must implement GetRouteListView, which Initialize calls once and stores in
    /// RouteListView.
    /// </summary>
    public abstract class ChangeRouteScreenBase : BaseScreen
    {
        ChangeRouteScreenController controller;
        
        protected CategoriesView categoriesView;
        protected ChangeRouteScreenTitleView titleView;
        
        protected FilterView filterView;
        protected abstract RoutesListViewBase GetRouteListView();
        public RoutesListViewBase RouteListView { get; private set; }
        protected SearchView searchView;

        protected override void Awake()
        {
            base.Awake();
            // The controller is added here so it exists when Initialize binds search, filter and
            // route callbacks to its methods.
            controller = this.AddComponent<ChangeRouteScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CreateBackgroundImage();

            CloseOnEscape = true;

            // --------------
            // Title
            // --------------
            titleView = UIRect.Create<ChangeRouteScreenTitleView>(transform, "titleView");
            titleView.SetTitle(I18n.Route.Get("changeRouteTitle"));
            // In search mode the back button only leaves search; outside it the button closes the
            // screen.
            titleView.BackButtonAction = () =>
            {
                if (searchView.Active)
                {
                    ToggleSearch();
                }
                else 
                {
                    Close();
                }
            };
            // Search and cancel both toggle, because ToggleSearch shows only one of the two
            // buttons at a time.
            titleView.SearchButtonAction = () =>
            {
                ToggleSearch();
            };
            titleView.CancelButtonAction = () =>
            {
                ToggleSearch();
            };


            // --------------
            // Categories
            // --------------
            categoriesView = UIRect.Create<CategoriesView>(transform, "categoriesView");
            categoriesView.CategorySelected = OnCategorySelected;
            categoriesView.ApplyRouteFilterInFilterView = ApplyRouteFilterInFilterView;

            // --------------
            // Search
            // --------------
            searchView = UIRect.Create<SearchView>(transform, "searchView");
            // Every edit of the search text goes straight to the controller's search.
            searchView.ValueChanged = controller.SearchRoutes;
            searchView.Hidden = true;

            // --------------
            // Filter
            // --------------
            filterView = UIRect.Create<FilterView>(transform, "filterView");
            filterView.OrderAction = controller.ChangeRouteOrder;
            filterView.OrderTypeAction = controller.ChangeRouteOrderType;

            // --------------
            // Routes
            // --------------
            RouteListView = GetRouteListView();
            RouteListView.AllowsSelection = false;
            // Picking a route records analytics, publishes the selection and closes the screen
            // (see ChangeRouteScreenController.SelectRoute).
            RouteListView.RouteSelected = controller.SelectRoute;

            // Controller
            controller.CategoriesController = categoriesView.Controller;
            // These must be assigned before any controller call that loads, searches or sorts
            // routes, since those calls forward to these objects.
            controller.RouteListController = RouteListView.Controller;
            // When a search finishes, the controller shows or hides the "no routes found" label
            // from the result count.
            controller.RouteListController.FindRoutesFinishedAction = controller.SearchRoutesFinished;
        }

        /// <summary>
        /// Escape in search mode only leaves search, like the back button; otherwise it falls
        /// through to the base handling.
        /// </summary>
        public override void OnEscape()
        {
            if (searchView.Active)
            {
                ToggleSearch();
                return;
            }
       
            base.OnEscape();
        }

        /// <summary>
        /// An id of -1 means nothing is selected: the controller selects the first category, which
        /// also loads its routes, and that id is saved instead. For example, -1 with a first
        /// category of 4 saves 4. Any other id loads routes for the controller's current selection
        /// and is saved as given.
        /// </summary>
        protected virtual void OnCategorySelected(int categoryId)
        {
            int result = categoryId;
            if (categoryId == -1) 
            {
                result = controller.SelectFirstCategory();
            }
            else
            {
                controller.LoadRoutes();
            } 

            controller.SaveSelectedCategoryId(result);
        }
        
        /// <summary>
        /// Restores a sort state by invoking the filter view's order and order-type buttons; the
        /// nullable values are passed through unchanged.
        /// </summary>
        public void ApplyRouteFilterInFilterView(RouteOrder? routeOrder, RouteOrderType? routeOrderType)
        {
            filterView.RouteOrderButtonInvoke(routeOrder);
            filterView.RouteOrderTypeButtonInvoke(routeOrderType);
        }

        protected virtual void ToggleSearch(string inputString = null)
        {
            // This holds the state before the toggle, so true means search mode is being left.
            var searchActive = searchView.Active;
            RouteListView.ShowEnter3OrMoreCharactersLabel(false);
            titleView.SearchButton.Active = searchActive;
            titleView.CancelButton.Active = !searchActive;
            searchView.Active = !searchActive;
            // The category strip is visible exactly when the search field is not.
            categoriesView.Active = searchActive;
            if(searchActive)
            {
                // Leaving search reloads the selected category's routes.
                controller.LoadRoutes();
            }
            else
            {
                // Entering search focuses the field, empties the list and runs a search on the
                // field's current text. A prefilled input is written one frame later, so the
                // search here still uses the text that was there before.
                searchView.InputField.ActivateInputField();
                if(!string.IsNullOrEmpty(inputString))
                {
                    StartCoroutine(SetSearchInputTextInNextFrame(inputString));
                }
                controller.ClearRoutes();
                controller.SearchRoutes(searchView.Text);
            }

            filterView.ToggleSearch(searchView.Active);
        }

        /// <summary>
        /// Waits one frame, then sets the text and puts the caret after its last character.
        /// </summary>
        IEnumerator SetSearchInputTextInNextFrame(string input)
        {
            yield return null;
            searchView.InputField.Text = input;
            searchView.InputField.InputFieldComponent.caretPosition = input.Length;
        }
        
        /// <summary>
        /// The gap above and below the filter row and below the list. The mobile screen overrides
        /// it with 15.
        /// </summary>
        protected virtual int VerticalSpace { get; } = 36;
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Leaves 55 on each side; a 1000-wide screen gives 890-wide children.
            var childWidth = Width - (2 * 55);

            titleView.Width = Width;
            titleView.NeedsLayoutChildren = true;
            titleView.LayoutChildrenIfNeeded();
            
            // The category strip and the search field take the same 100-high slot under the title;
            // only one is active at a time.
            categoriesView.Size = new Vector2(childWidth, 100);
            categoriesView.Top = titleView.Bottom;
            categoriesView.CenterX = 0.5f * Width;
            
            searchView.Size = new Vector2(childWidth, 100);
            searchView.Top = titleView.Bottom;
            searchView.CenterX = 0.5f * Width;

            filterView.Size = new Vector2(childWidth, 44);
            // The filter always sits below the category strip. This also holds in search mode,
            // because the search field has the same top and height.
            filterView.Top = categoriesView.Bottom + VerticalSpace;
            filterView.CenterX = CenterX - 20;

            // The list fills the remaining height, minus one gap above it and one below. With
            // Height 1080, a filter bottom of 255 and a gap of 36, the list is 753 high and starts
            // at 291.
            var routeListHeight = Height - filterView.Bottom - 2 * VerticalSpace;
            RouteListView.Size = new Vector2(childWidth, routeListHeight);
            RouteListView.Top = filterView.Bottom + VerticalSpace;
            RouteListView.CenterX = 0.5f * Width;
        }
    }
}
