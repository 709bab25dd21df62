/*
 * Connects the breadcrumb view to the scene's ScreensController. On Start it builds the crumbs
 * from the current screen stack and forces a layout at once, and NavigateTo pops the stack back to
 * the chosen screen.
 */
using System.Linq;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.UI.Common.Screens;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.TopBar
{
    public class BreadcrumbNavigationViewController : BaseViewController
    {
        private ScreensController screensController;
        
        private BreadcrumbNavigationView view;
        
        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<BreadcrumbNavigationView>();
            screensController = FindObjectOfType<ScreensController>();
        }

        protected override void Start()
        {
            base.Start();

            // Each screen is cast to BaseScreen, because CreateNavigation reads Active and
            // DisplayName. Layout is then forced immediately so the crumbs are positioned without
            // waiting for a later pass.
            view.CreateNavigation(screensController.Screens.Select(s => (BaseScreen)s));
            view.NeedsLayoutChildren = true;
            view.LayoutChildrenIfNeeded();
        }
        
        public void NavigateTo(UIScreen screen)
        {
            screensController.PopTo(screen);
        }
    }
}
