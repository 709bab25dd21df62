/*
 * A dashboard tile detail page that adds an optional yellow action button in its bottom-right
 * corner, makes that button the page's navigation target while it is active, and attaches
 * analytics to it. Initialize creates the button hidden. LayoutChildren pins it near the corner.
 * Navigation and SetSurrounding register the button only when it is Active, and otherwise fall
 * back to the base box or do nothing. Start then sets up analytics using ids from the enclosing
 * DashboardTileView, which is found lazily among the parents.
 */
using System;
using NLog;
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Logger = NLog.Logger;
using UiAnalyticsExtensions = Sydenor.UI.RemoteAnalytics.UiAnalyticsExtensions;

namespace Sydenor.UI.Dashboard.DashboardTile {
    public class ActionTilePageDetailView : TilePageDetailView {
        public UIButton ActionButton { get; private set; }
        

        protected override void Initialize() {
            base.Initialize();

            ActionButton = ButtonFactory.CreateYellow(transform, "Action Button", icon: null, ButtonSize.Plain, ButtonStyle.Plain);
            ActionButton.name = "ActionButton";
            ActionButton.MinWidth = 0;
            // The button starts inactive, so Navigation and SetSurrounding ignore it until
            // something sets Active to true.
            ActionButton.Active = false;
            ActionButton.LeftInset = ActionButton.RightInset = 16;
        }

        protected override void Start() {
            base.Start();
            InitAnalytics();
        }
        
        protected override void LayoutChildren() {
            base.LayoutChildren();

            // The button's bottom and right edges sit 24 units inside this view's current size, so
            // a resize needs another layout pass.
            ActionButton.Bottom = Height - 24;
            ActionButton.Right = Width - 24;
        }

        public override Node.NavBox Navigation(UINavigation navigation) {
            var actionButtonNode = ActionButton.Active 
                ? navigation.Add(ActionButton.ButtonComponent) 
                : null;
            // With no active button the base navigation box is used; otherwise the button alone
            // forms this view's box.
            if (!actionButtonNode) {
                return base.Navigation(navigation);
            }
            return new Node.NavBox(actionButtonNode);
        }

        public override void SetSurrounding(UINavigation navigation, Node.NavBox surrounding) {
            var thisViewNode = ActionButton.Active
               ? navigation.Add(ActionButton.ButtonComponent)
               : null;
            // An inactive button gets no node, so the surrounding links are simply dropped.
            if (thisViewNode == null) {
	            return;
            }
            thisViewNode.Set(surrounding);
        }

        public override void SetInteractable(bool value) {
            base.SetInteractable(value);
            ActionButton.Interactable = value;
        }


        private DashboardTileView tileView;

        /// <summary>
        /// This is a lazy cache. A null lookup result is not stored, so each access repeats
        /// GetComponentInParent until a parent tile view is found.
        /// </summary>
        private DashboardTileView TileView => tileView ?? (tileView = GetComponentInParent<DashboardTileView>());

        private void InitAnalytics() {
            // Any exception while building the analytics chain is logged as a warning, so Start
            // still completes.
            try {
                // The null-conditional skips the whole chain of setters when
                // CreateActionButtonAnalytics returns null.
                CreateActionButtonAnalytics()
                    ?.WithCurrentPageFnc(TileView.AnalyticsCurrentPageId)
                    .WithDisplayViewNameFnc(TileView.AnalyticsCurrentTabName)
                    .WithDisplayedContentIdFnc(TileView.AnalyticsContentId);
            } catch (Exception e) {
                log.Warn(e, "Analytics cannot be initialized");
            }
        }

        private IInteractionAnalyticEvent CreateActionButtonAnalytics() {
            // Deconstruction is positional: interactionId becomes sectionName and viewName becomes
            // pageType.
            var (sectionName, pageType) = ActionButtonAnalyticsStrings();
            return ActionButton.GetAnalytics().Init(sectionName, pageType);
        }

        /// <summary>
        /// Example: with base interaction id "Tile" and BaseUiId "Dash", this returns
        /// ("Tile_ActionButton", "Dash/ActionTilePageDetailView/ActionButton"). GetType gives the
        /// runtime subclass name, so subclasses change the path. Without a parent tile view both
        /// strings are empty.
        /// </summary>
        protected virtual (string interactionId, string viewName) ActionButtonAnalyticsStrings() {
            return TileView == null
                ? (string.Empty, string.Empty)
                : (interactionId: $"{TileView.AnalyticsBaseInteractionId()}_ActionButton",
                   viewName: $"{TileView.BaseUiId}/{GetType().Name}/ActionButton");
        }
    }
}
