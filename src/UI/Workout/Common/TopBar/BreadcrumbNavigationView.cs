/*
 * Builds and lays out a breadcrumb row for the top bar from the stack of displayed screens, and
 * wires that row into directional navigation. CreateNavigation removes the previous items and
 * builds one of two layouts: a single title for the active screen, or a home button followed by a
 * separator and a label for each later screen. LayoutChildren reads the same mode and item list,
 * so it must run after CreateNavigation to position the new items. Clicks on the home button or on
 * inactive labels go to the sibling BreadcrumbNavigationViewController, which pops back to that
 * screen. Navigation links the selectable items into a left-to-right chain.
 */
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;
using NavBox = Sydenor.UI.Common.Navigation.Node.NavBox;

namespace Sydenor.UI.Workout.Common.TopBar
{
    public class BreadcrumbNavigationView : UIRect
    {
        private const int ItemsSpacing = 24;
        private const int LabelHeight = 50;

        private const string ItemsSeparatorPath = "Images/Workouts/Icons/icon-breadcrumb-separator";
        private const string HomeIconPath = "Images/Workouts/Icons/icon-home";
        
        /// <summary>
        /// Items in display order. The list is rebuilt on every CreateNavigation and read by
        /// LayoutChildren and Navigation.
        /// </summary>
        private readonly List<UIRect> navigationItems = new List<UIRect>();
        private BreadcrumbNavigationViewController controller;
        /// <summary>
        /// The mode is kept between rebuilds. A stack whose active screen is not a
        /// BaseWorkoutScreen therefore reuses the previous mode.
        /// </summary>
        private BreadCrumbNavigationMode navigationMode;
        
        protected override void Awake()
        {
            base.Awake();
            // The view creates its own controller. The controller's Awake then looks this view up
            // on the same GameObject.
            controller = AddComponent<BreadcrumbNavigationViewController>();
        }

        public void CreateNavigation(IEnumerable<BaseScreen> displayedScreens)
        {
            // Unity's Destroy only schedules removal, so the list is cleared separately. This
            // stops stale items from being laid out or linked.
            DestroyNavigationItems();
            navigationItems.Clear();
            
            // Only the first active screen decides the mode. If that screen is not a
            // BaseWorkoutScreen, workoutScreen is null and the mode stays as it was.
            BaseWorkoutScreen workoutScreen = displayedScreens.FirstOrDefault(s => s.Active) as BaseWorkoutScreen;
            navigationMode = workoutScreen != null ? workoutScreen.BreadCrumbNavigationMode : navigationMode;
            
            if (navigationMode == BreadCrumbNavigationMode.TopMost)
            {
                navigationItems.Add(CreateNavigationLabel(workoutScreen.DisplayName, true));
                return;
            }

            BaseScreen homeScreen = displayedScreens.FirstOrDefault();
            if (homeScreen == null)
            {
                return;
            }
            
            // The first displayed screen is treated as home and gets an icon button instead of a
            // text label.
            navigationItems.Add(CreateHomeButton(homeScreen));

            foreach (BaseScreen screen in displayedScreens.Skip(1))
            {
                // The home button is already in the list, so a separator comes before every later
                // label. Example: screens Home, Plans and Detail (active) give home, separator,
                // PLANS, separator, DETAIL.
                if(navigationItems.Count > 0)
                {
                    navigationItems.Add(CreateNavigationSeparator());
                }

                UILabel screenNameLabel = CreateNavigationLabel(screen.DisplayName, screen.Active);
                // Only inactive crumbs get a Button and a MouseOverPointer. The Button also makes
                // them selectable for Navigation, while the active crumb stays a plain highlighted
                // label.
                if (!screen.Active)
                {
                    screenNameLabel.AddComponent<Button>().onClick.AddListener(() => { controller.NavigateTo(screen); });
                    screenNameLabel.AddComponent<MouseOverPointer>();
                }
                
                navigationItems.Add(screenNameLabel);
            }
        }

        private void DestroyNavigationItems()
        {
            foreach (UIRect itm in navigationItems)
            {
                Destroy(itm.gameObject);
            }
        }

        private UIButton CreateHomeButton(BaseScreen homeScreen)
        {
            var button = ButtonFactory.CreateIconButton(transform, Resources.Load<Sprite>(HomeIconPath));
            button.OnClick.AddListener(() => { controller.NavigateTo(homeScreen); });
            return button;
        }

        private UILabel CreateNavigationLabel(string screenName, bool active)
        {
            UILabel label = LabelFactory.Create(transform, 40, Fonts.Workouts.BarlowCondensed400);
            label.Text = screenName.ToUpper();
            // Raycasting is turned on so clicks reach the Button that is added to inactive labels.
            label.TextComponent.raycastTarget = true;
            label.Color = active ? Colors.Workouts.Jonquil : Colors.Workouts.White;

            return label;
        }
        
        private UIImage CreateNavigationSeparator()
        {
            UIImage arrowImage = Create<UIImage>(transform);
            arrowImage.Sprite = Resources.Load<Sprite>(ItemsSeparatorPath);
            arrowImage.Size = arrowImage.NativeSize / 2;
            
            return arrowImage;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            if (navigationMode == BreadCrumbNavigationMode.TopMost)
            {
                UIRect navigationLabel = navigationItems.FirstOrDefault();
                if (navigationLabel == null)
                {
                    return;
                }

                // In TopMost mode the only item is the title label. It is truncated vertically,
                // wrapped to the view width, fixed at LabelHeight and centred.
                if (navigationLabel is UILabel label)
                {
                    label.VerticalOverflow = VerticalWrapMode.Truncate;
                    label.HorizontalOverflow = HorizontalWrapMode.Wrap;
                    label.TrimSize(Width); 
                    label.Height = LabelHeight;
                    label.Center = Size / 2;
                }
            }
            else
            {
                foreach (UIRect item in navigationItems)
                {
                    // Only labels are trimmed to their text before the row layout, so each takes
                    // just the width of its own text.
                    if(item is UILabel label)
                    {
                        label.TrimSize();
                    }
                }

                // Places the items in one row within the view's bounds, with ItemsSpacing between
                // them.
                HorizontalLayout.LayoutGroup(navigationItems, new Rect(0, 0, Width, Height), ItemsSpacing);
            }
        }

        public NavBox Navigation(UINavigation navigation, NavBox surrounding)
        {
            if (navigationItems.Count == 0)
            {
                return new NavBox();
            }
            
            // Only items that carry a Selectable join navigation. This covers the home button if
            // it has one and the inactive labels that were given a Button.
            List<Node> navigationNodes = navigationItems.
                Where(itm => itm.GetComponent<Selectable>() != null).
                Select(itm => navigation.Add(itm.GetComponent<Selectable>(), null)).ToList();

            if (navigationNodes.Count == 0)
            {
                return new NavBox();
            }

            for (int i = 0; i < navigationNodes.Count; i++)
            {
                // Every node exits up and down to the top and bottom of the surrounding box.
                // Neighbouring nodes are linked to each other left and right.
                navigationNodes[i].Down(surrounding.Bottom).Up(surrounding.Top);

                if (i > 0)
                {
                    navigationNodes[i].Left(navigationNodes[i - 1]);
                    navigationNodes[i - 1].Right(navigationNodes[i]);
                }
            }

            // The ends of the chain hand off to the surrounding box on both sides. With selectable
            // items A, B and C, A's left goes to surrounding.Left and C's right goes to
            // surrounding.Right.
            navigationNodes[0].Left(surrounding.Left);
            navigationNodes[navigationNodes.Count - 1].Right(surrounding.Right);

            return new NavBox(navigationNodes[0], navigationNodes[navigationNodes.Count - 1], navigationNodes[0], navigationNodes[0]);
        }
    }
}
