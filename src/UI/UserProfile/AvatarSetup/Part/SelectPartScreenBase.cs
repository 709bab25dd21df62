/*
 * Shows the part choices for one avatar category, using the generic part setup screen with
 * AvatarPartItem. A part details view lays over the avatar view to show physical properties, and
 * its help button opens a bike parameters dialog. Parts with physical properties get their own
 * taller FrameListViewItem rows under their own recycle id; all other rows come from the base
 * class. Selecting a row puts the part on the model through the controller, refreshes the details
 * view and, for an unowned part, switches to the full-screen avatar view. Set must be called to
 * give the controller its category id.
 */
using System;
using Sydenor.UI;
using Sydenor.UI.Common;
using Sydenor.UI.UserProfile.AvatarSetup.Common;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using Sydenor.Backend.Avatar.Model;
using Sydenor.UI.UserProfile.AvatarSetup.Part;
using Sydenor.UI.Factories;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
using UnityEngine;
using Sydenor.UI.Workout.Dialogs;
using PeldaRia.UI.ListView;
using PeldaRia.Utils;

namespace Sydenor.UI.UserProfile.AvatarSetup.Part
{
    public class SelectPartScreenBase : BaseAvatarPartSetupScreen<AvatarPartItem>
    {
        protected PartDetailsView partDetailsView;
        protected BikeParametersDialog bikeParametersDialog;

        public override string DisplayName => titleLabel.Text.ToUpper();

        protected override string SelectedItemText => I18n.Other.Get("avatarSetupLabelSelected").ToUpper();

        protected override BaseAvatarPartSetupScreenController<AvatarPartItem> CreateController() =>
            this.AddComponent<SelectPartScreenController>();
        
        /// <summary>
        /// CreateController adds a SelectPartScreenController, so this cast yields that instance.
        /// </summary>
        public SelectPartScreenController Controller => base.Controller as SelectPartScreenController;
        
        protected override void Initialize()
        {
            base.Initialize();

            partDetailsView = UIRect.Create<PartDetailsView>(avatarView.transform);
            partDetailsView.name = "partDetailsView";
            partDetailsView.Hidden = true;
            // The help button in the details view opens the bike parameters dialog.
            partDetailsView.HelpButtonAction = ShowBikeParametersDialog;
        }
        
        protected virtual void ShowBikeParametersDialog()
        {
            // A new dialog is created each time. The field keeps it so Hide and the navigation
            // rebuild can find it.
            bikeParametersDialog = UIRect.Create<BikeParametersDialog>();
            bikeParametersDialog.SetTitle(I18n.Other.Get("bikeParametersDialogTitle"));
            
            var closeAction = new DialogAction(I18n.General.Get("closeButton"), DialogActionStyle.Cancel, HideBikeParametersDialog);
            bikeParametersDialog.AddAction(closeAction);
            
            bikeParametersDialog.SetPreferredSize();
            ShowDialog(bikeParametersDialog);
        }
        
        protected virtual void HideBikeParametersDialog()
        {
            HideDialog(bikeParametersDialog);
            // Clearing the field stops the navigation's dialog chain from picking a dialog that is
            // already hidden.
            bikeParametersDialog = null;
        }

        public void Set(string id, string title)
        {
            // The id is the category the controller loads parts for.
            Controller.Initialize(id);
            titleLabel.Text = title.ToUpper();
            InitListViewAnalytics();
        }
        
        public override void SetFullScreenAvatarView(bool fullScreen)
        {
            base.SetFullScreenAvatarView(fullScreen);
            partDetailsView.Fullscreen = fullScreen;
            partDetailsView.SetBackgroundColor(avatarView.BackgroundColor);
        }

        protected override string GetSelectedItemContentId(int section, int rowIndex)
        {
            // Returns an empty id when there is no data or the row is past the end.
            if (Data == null || Data.Count <= rowIndex)
            {
                return string.Empty;
            }

            return Data[rowIndex]?.Id ?? string.Empty;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The details view matches the avatar view's size, so it covers it exactly.
            partDetailsView.Size = avatarView.Size;
        }

        public override UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            // No data means no row to return.
            if (Data.IsNullOrEmpty())
            {
                return null;
            }

            var part = Data[row];
            if (!part.HasPhysicalProperties)
            {
                return base.GetItem(listView, section, row);
            }

            // Frame part
            var item = listView.GetRecycledItem("FrameListItem") as FrameListViewItem;

            if (item == null)
            {
                item = UIRect.Create<FrameListViewItem>();
                item.RecycleId = "FrameListItem";
                item.AutoDestroy = true;
            }

            // SetItem fills the common row fields; SetPart then adds the frame-specific content.
            SetItem(item, part);
            item.SetPart(part);
            item.SetSelectedLabel(SelectedItemText);
            var listViewPath = new ListViewPath(section, row);
            item.SetSelected(listView.IsItemSelected(listViewPath));
            item.SetBuyButtonAction(Controller.InitPurchasePart, part);
            return item;
        }

        public override void UpdateItem(UIListView listView, int section, int row)
        {          
            var part = Data[row];
            if (!part.HasPhysicalProperties)
            {
                base.UpdateItem(listView, section, row);
                return;
            }

            // Only rows on screen are refreshed here; rows off screen are filled by GetItem when
            // they reappear.
            var item = listView.GetVisibleItem(new ListViewPath(section, row)) as FrameListViewItem;

            if (item != null)
            {
                var listViewPath = new ListViewPath(section, row);
                item.SetSelected(listView.IsItemSelected(listViewPath));
                SetItem(item, part);
                item.SetPart(part);
                item.SetBuyButtonAction(Controller.InitPurchasePart, part);
            }
        }

        public override float GetItemHeight(UIListView listView, int section, int row)
        {
            // Rows without physical properties, and calls made when there is no data, use the base
            // height.
            if (Data.IsNullOrEmpty() || !Data[row].HasPhysicalProperties)
            {
                return base.GetItemHeight(listView, section, row);
            }

            // Frame rows use this taller fixed height.
            return 252;
        }
        
        public override void OnItemSelected(int section, int row)
        {
            base.OnItemSelected(section, row);
            if (!Data.IsNullOrEmpty())
            {
                var part = Data[row];
                Controller.SetPartToModel(part);
                SetModelPropertiesDetail(part);

                // An unowned part opens the full-screen view, where the details view offers its
                // buy button.
                if (!part.Owned)
                {
                    SetFullScreenAvatarView(true);
                }
            }
        }

        public void SetModelPropertiesDetail(AvatarPartItem part)
        {
            // A null part, or one without physical properties, hides the details view instead of
            // showing stale values.
            if (part == null || !part.HasPhysicalProperties)
            {
                partDetailsView.Hidden = true;
                return;
            }

            partDetailsView.Set(part, Controller.InitPurchasePart);
            partDetailsView.SetBackgroundColor(avatarView.BackgroundColor);
            partDetailsView.Hidden = false;
            partDetailsView.NeedsLayoutChildren = true;
        }
    }
}
