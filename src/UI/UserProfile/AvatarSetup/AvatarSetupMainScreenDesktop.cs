/*
 * Keeps a directional navigation graph over the desktop avatar setup screen's buttons and rebuilds
 * it from scratch whenever the screen's state changes. The rebuild runs after start-up, after
 * full-screen toggling, after new category data, after the loading indicator shows or hides, and
 * whenever the number of open dialogs changes. Each rebuild picks one layout by priority: the
 * full-screen close button, then the loading indicator's cancel button, then the error view's
 * button, then the normal content. In the normal layout, the back button, the full-screen button
 * and a vertical column of category buttons are linked to each other.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Node = Sydenor.UI.Common.Navigation.Node;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
    public class AvatarSetupMainScreenDesktop : AvatarSetupMainScreenBase
    {
        /// <summary>
        /// Created in Initialize, and UpdateNavigation reads it without a null check, so Initialize
        /// must run before any rebuild.
        /// </summary>
        private UINavigation navigation;
        private const float DefaultZ = -2000f;

        protected override void Start()
        {
            base.Start();

            // Rebuilt once base.Start has run, so the first graph reflects whatever state the base
            // start-up leaves.
            UpdateNavigation();
        }
        
        protected override void Initialize()
        {
            base.Initialize();

            navigation = this.AddComponent<UINavigation>();
            navigation.PositionZ = DefaultZ;

            // This is an assignment rather than +=, so it replaces any handler set earlier and
            // makes every change in dialog count trigger a rebuild.
            NumberOfDialogsChanged = UpdateNavigation;
        }

        public override void SetFullScreenAvatarView(bool fullScreen)
        {
            base.SetFullScreenAvatarView(fullScreen);

            UpdateNavigation();
        }

        public override void Set(
            IEnumerable<AvatarCategoryTypeData> categoryTypes,
            IEnumerable<AvatarCategoryData> categories)
        {
            base.Set(categoryTypes, categories);

            UpdateNavigation();
        }

        public override void ShowLoadingIndicator(string message = null, Action cancelAction = null)
        {
            base.ShowLoadingIndicator(message, cancelAction);

            UpdateNavigation();
        }

        public override void HideLoadingIndicator()
        {
            base.HideLoadingIndicator();

            UpdateNavigation();
        }

        /// <summary>
        /// Clears every node and adds the back button first in all branches. Full-screen view wins
        /// over a loading indicator, which wins over an error view, which wins over the normal
        /// content layout.
        /// </summary>
        void UpdateNavigation()
        {
            // While the component is disabled, nothing is cleared, so the previous graph stays
            // until a later call finds it enabled.
            if (!navigation.enabled)
            {
                return;
            }

            navigation.Clear();

            var backNode = navigation.Add(backButton.ButtonComponent);
            if (isFullScreenAvatarView)
            {
                navigation.Default = navigation.Add(closeFullScreenButton.ButtonComponent);
            }
            else if (loadingIndicatorView != null)
            {
                // Any current selection is dropped. If the indicator offers no cancel button, the
                // method returns before UpdateTopology, with only the back node added after the
                // Clear.
                navigation.Deselect();
                var cancelButton = loadingIndicatorView.GetCancelButton();
                if (cancelButton == null)
                {
                    return;
                }
                
                navigation.Default = navigation.Add(cancelButton.ButtonComponent);
            }
            else if (ErrorView != null)
            {
                navigation.Deselect();
                var button = ErrorView.GetButton();
                if (button == null)
                {
                    return;
                }

                // From the error button, both Up and Left move to the back button, which becomes
                // the default.
                var nextNode = navigation.Add(button.ButtonComponent);
                nextNode
                    .Up(backNode)
                    .Left(backNode);
                navigation.Default = nextNode;
            }
            else
            {
                var fullScreenButtonNode = navigation.Add(avatarView.FullScreenButton.ButtonComponent);
                var errorButtonNode = ErrorView != null
                    ? navigation.Add(ErrorView.GetButton().ButtonComponent) 
                    : null;

                // Nodes are collected in sortedButtonGroups order and then in each group's Buttons
                // order, which gives the top-to-bottom order of the column linked below.
                var buttonNodes = new List<Node>();
                foreach (var buttonGroupView in sortedButtonGroups)
                {
                    foreach (var button in buttonGroupView.Buttons)
                    {
                        buttonNodes.Add(navigation.Add(button.ButtonComponent));
                    }
                }
                
                // From the back button, both Right and Down lead to the full-screen button.
                backNode
                    .Right(fullScreenButtonNode)
                    .Down(fullScreenButtonNode);
                // Right from the full-screen button goes to the first content button if any exist,
                // otherwise to the error button node, and otherwise back to the back button.
                Node firstNodeInButtonContent = backNode;
                if (buttonNodes.Count > 0)
                {
                    firstNodeInButtonContent = buttonNodes[0];
                }
                else if (errorButtonNode)
                {
                    firstNodeInButtonContent = errorButtonNode;
                    firstNodeInButtonContent.Left(fullScreenButtonNode);
                }
                    
                fullScreenButtonNode
                    .Right(firstNodeInButtonContent)
                    .Left(backNode)
                    .Up(backNode);
                
                // Chains the column vertically. For buttons A, B and C: A gets Down B and a null
                // Up, B gets Up A and Down C, and C gets Up B and a null Down. All three get Left
                // to the full-screen button.
                for (int i = 0; i < buttonNodes.Count; i++)
                {
                    var nextNode = i + 1 < buttonNodes.Count ? buttonNodes[i + 1] : null;
                    var previousNode = i - 1 >= 0 ? buttonNodes[i - 1] : null;

                    buttonNodes[i]
                        .Down(nextNode)
                        .Up(previousNode)
                        .Left(fullScreenButtonNode);
                }
                
                // In the normal layout, the back button is the default node.
                navigation.Default = backNode;
            }
            // Reached only by branches that did not return early.
            navigation.UpdateTopology();
        }
    }
}
