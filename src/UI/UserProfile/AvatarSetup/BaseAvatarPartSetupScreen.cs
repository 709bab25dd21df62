/*
 * Generic base for avatar screens where the user picks a part from a list, optionally tints it
 * with a colour slider, and buys priced items. The screen acts as its own list data source,
 * building rows from Data. It forwards selection, colour changes, purchases and retries to a
 * controller that the subclass creates in Awake. Initialize reads Controller, so the controller
 * must exist by then. Public methods let callers replace the list data, set the selection, adjust
 * the slider and update the avatar model. While a loading indicator or error view is present, the
 * avatar view, list and slider are hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.RemoteAnalytics.Model;
using Sydenor.UI.UserProfile.AvatarSetup.Common;
using Sydenor.UI.Workout;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.Dialogs;
using Sydenor.UI.Workout.FlashMessage;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using PeldaRia.UI.ListView;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
    public abstract class BaseAvatarPartSetupScreen<T> : BaseAvatarSetupScreen, IListViewDataSource where T : IAvatarSetupListData
    {
        protected UIColorSlider colorSlider;
        protected BaseDialog coinsNeededDialog;
        protected BaseDialog confirmPurchaseDialog;
        protected ErrorView errorView;
        /// <summary>
        /// Row of the current selection, or -1 when nothing is selected. It is written by
        /// OnItemSelected and SetSelectedItem and read by ScrollToSelectedItem.
        /// </summary>
        int selectedIndex = -1;

        /// <summary>
        /// Null after ReloadData(null), which shows the error view. In that state GetRowCount
        /// reports zero rows.
        /// </summary>
        protected List<T> Data { get; private set; }
        /// <summary>
        /// Null if contentScrollView is not a UIListView. CreateContentView always supplies one.
        /// </summary>
        public UIListView ListView => contentScrollView as UIListView;

        abstract protected string SelectedItemText { get; }

        public BaseAvatarPartSetupScreenController<T> Controller { get; protected set; }

        protected virtual UIColorSlider CreateColorSlider()
        {
            return Create<UIColorSlider>(transform);
        }
        
        protected override void Awake()
        {
            base.Awake();

            Controller = CreateController();
        }

        protected override void Initialize()
        {
            base.Initialize();

            colorSlider = CreateColorSlider();
            colorSlider.name = "colorSlider";
            // Slider changes go straight to the controller. SetColorSelectorValue detaches this
            // callback while it sets the colour from code.
            colorSlider.ColorChanged = Controller.SelectedColorChanged;
            colorSlider.Direction = Slider.Direction.TopToBottom;
            colorSlider.BackgroundThickness = 16f;
            colorSlider.HandleSize = 40f;
            // The slider starts with a single black colour and inactive. SetColorSliderVisibility
            // later decides whether it shows.
            colorSlider.SetColors(new[] { Color.black });
            colorSlider.Active = false;
        }

        protected override UIScrollView CreateContentView()
        {
            UIListView view = Create<UIListView>(transform);
            view.name = "list";
            // The screen answers the list's row, header and height queries itself and allows at
            // most one selected row.
            view.DataSource = this;
            view.OnItemSelected.AddListener(OnItemSelected);
            view.AllowsSelection = true;
            view.AllowsMultipleSelection = false;
            Destroy(view.VerticalScrollBar.gameObject);

            return view;
        }

        protected abstract BaseAvatarPartSetupScreenController<T> CreateController();

        /// <summary>
        /// At most one instance is shown at a time: the field stays non-null while the dialog is
        /// open, and HideCoinsNeededDialog resets it so the dialog can be shown again.
        /// </summary>
        public virtual void ShowCoinsNeededDialog()
        {
            if (coinsNeededDialog != null)
            {
                return;
            }
            
            coinsNeededDialog = Create<BaseDialog>("coinsNeededDialog");
            coinsNeededDialog.SetTitle(I18n.Other.Get("profileMoreCoinsNeededHeader"));
            coinsNeededDialog.SetMessage(I18n.Other.Get("profileMoreCoinsDescription"));
            coinsNeededDialog.AddAction(new DialogAction(I18n.General.Get("closeButton"),
                DialogActionStyle.Cancel,
                HideCoinsNeededDialog));
            coinsNeededDialog.Insets = new Insets(32f);
            coinsNeededDialog.SetPreferredSize();

            ShowDialog(coinsNeededDialog);
        }

        protected virtual void HideCoinsNeededDialog()
        {
            if (coinsNeededDialog == null)
            {
                return;
            }
            
            HideDialog(coinsNeededDialog);
            coinsNeededDialog = null;
        }

        public virtual void ShowConfirmPurchaseDialog(AvatarPartItem part)
        {
            // Nothing is shown for a part without a price, or while a confirmation is already
            // open.
            if (confirmPurchaseDialog != null || !part.Price.HasValue)
            {
                return;
            }
            
            confirmPurchaseDialog = Create<BaseDialog>("coinsNeededDialog");
            confirmPurchaseDialog.SetTitle(I18n.Other.Get("profileConfirmPurchaseHeader"));
            confirmPurchaseDialog.SetMessage(string.Format(I18n.Other.Get("profileConfirmPurchaseDescription", part.Price.Value)));
            confirmPurchaseDialog.AddAction(new DialogAction(I18n.General.Get("cancelButton"),
                DialogActionStyle.Cancel,
                HideConfirmPurchaseDialog));
            // Confirming closes the dialog before the purchase is awaited. The controller's
            // boolean result picks a success or failure flash message.
            confirmPurchaseDialog.AddAction(new DialogAction(I18n.Other.Get("profileConfirmPurchaseButton"), DialogActionStyle.Default, async () =>
            {
                HideConfirmPurchaseDialog();
                var result = await Controller.ConfirmPurchasePart(part);
                if (result)
                {
                    WorkoutFlashMessageFactory.CreateInfo(I18n.General.Get("purchaseSuccessful")).Show();
                }
                else
                {
                    WorkoutFlashMessageFactory.CreateError(I18n.General.Get("purchaseFailed")).Show();
                }
            }));
            confirmPurchaseDialog.Insets = new Insets(32f);
            confirmPurchaseDialog.SetPreferredSize();

            ShowDialog(confirmPurchaseDialog);
        }

        protected virtual void HideConfirmPurchaseDialog()
        {
            if (confirmPurchaseDialog == null)
            {
                return;
            }
            
            HideDialog(confirmPurchaseDialog);
            confirmPurchaseDialog = null;
        }

        public override void SetFullScreenAvatarView(bool fullScreen)
        {
            base.SetFullScreenAvatarView(fullScreen);

            SetColorSliderVisibility();
        }

        public void SetColorSliderSelectedColor(Color color)
        {
            // Colour updates are dropped while the slider is inactive, so a hidden slider keeps
            // its old value.
            if (!colorSlider.Active)
            {
                return;
            }

            SetColorSelectorValue(color);
        }

        public void SetColorSliderColors(Color[] colors, bool gradient)
        {
            // With gradient set, the colours are passed to SetGradient. Otherwise they are passed
            // as discrete choices to SetColors.
            if (gradient)
            {
                colorSlider.SetGradient(colors);
            }
            else
            {
                colorSlider.SetColors(colors);
            }
        }

        public void SetColorSliderVisibility()
        {
            // The slider shows only when the controller allows colour change, the avatar is not
            // full-screen, and neither a loading indicator nor an error view is present.
            colorSlider.Active = Controller.AllowsColorChange && !isFullScreenAvatarView && loadingIndicatorView == null && errorView == null;
        }

        public virtual void OnItemSelected(int section, int row)
        {
            // The row is stored before the empty-data check, so it is remembered even when there
            // is no data to forward. The section is ignored because the list has a single section.
            selectedIndex = row;
            if (Data.IsNullOrEmpty())
            {
                return;
            }

            var partData = Data[row];
            var partId = partData.Id;
            Controller.SelectedItemChanged(partId);
        }

        public async Task SetModelPart(string category, string partId, Color color)
        {
            await avatarView.SetupModelPart(category, partId, color);
        }

        public void SetModelPartColor(string category, Color color)
        {
            avatarView.SetModelPartColor(category, color);
        }

        /// <summary>
        /// Used as the content-id callback for list analytics. It returns an empty string when Data
        /// is null, when the row is past the end, or when the item itself is null.
        /// </summary>
        protected virtual string GetSelectedItemContentId(int section, int rowIndex)
        {
            if (Data == null || Data.Count <= rowIndex)
            {
                return string.Empty;
            }

            var item = Data[rowIndex];
            return item?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Combines the controller's CategoryId, after FirstCharToUpper, with a fixed suffix, and
        /// names the content list after BaseAvatarSetupScreen.
        /// </summary>
        protected virtual AnalyticsComponentButtonId GetListAnalyticsId()
        {
            return new AnalyticsComponentButtonId(
                $"Select{Controller.CategoryId.FirstCharToUpper()}_SelectItem",
                $"{nameof(BaseAvatarSetupScreen)}_ContentListView");
        }

        public void ScrollToSelectedItem()
        {
            if (selectedIndex == -1)
            {
                return;
            }

            // Section 0 is correct because GetSectionCount always reports one section.
            ListViewPath listPath = new ListViewPath(0, selectedIndex);
            ListView.ScrollToPath(listPath, 0.5f);
        }

        #region Switch off color selection callback while setting color from code

        public void SetColorSelectorValue(Color color)
        {
            if (colorSlider == null)
            {
                return;
            }
            
            // The callback is detached so that assigning ColorValue does not report a code-driven
            // change back to Controller.SelectedColorChanged. Layout and the background texture
            // are brought up to date before the value is applied, and then the original callback
            // is restored.
            var callback = colorSlider.ColorChanged;
            colorSlider.ColorChanged = null;
            colorSlider.LayoutChildrenIfNeeded();
            colorSlider.UpdateBackgroundTextureIfNeeded();
            colorSlider.ColorValue = color;
            colorSlider.ColorChanged = callback;
        }

        #endregion

        public virtual void ReloadData(List<T> data)
        {
            // Data is assigned before the list reloads, so the data-source callbacks triggered by
            // ReloadData read the new list. A null list shows the error view instead of reloading.
            Data = data;
            if (data == null)
            {
                ShowErrorView();
            }
            else
            {
                HideErrorView();
                ListView.ReloadData();
            }
        }

        public void SetSelectedItem(int index)
        {
            selectedIndex = index;
            // An index of -1 clears every selection. Any other value selects that row in section
            // 0.
            if (index == -1)
            {
                ListView.DeselectAllItems();
            }
            else
            {
                ListView.SelectItem(new ListViewPath(0, index));
            }
        }

        public override void ShowLoadingIndicator(string message = null, Action cancelAction = null)
        {
            base.ShowLoadingIndicator(message, cancelAction);
            UpdateContentVisibility();
        }

        public override void HideLoadingIndicator()
        {
            base.HideLoadingIndicator();
            UpdateContentVisibility();
        }

        protected virtual void ShowErrorView()
        {
            // Only one error view is created at a time. Its button removes the view and then asks
            // the controller to load again.
            if (errorView)
            {
                return;
            }

            errorView = Create<ErrorView>(transform);
            errorView.SetButtonAction(() =>
            {
                HideErrorView();
                OnTryAgainButtonClick();
            });
            errorView.TrimSize();

            UpdateContentVisibility();
            NeedsLayoutChildren = true;
        }

        protected virtual void HideErrorView()
        {
            // Visibility and layout are refreshed even when no error view existed.
            if (errorView)
            {
                Destroy(errorView.gameObject);
                errorView = null;
            }

            UpdateContentVisibility();
            NeedsLayoutChildren = true;
        }

        protected virtual void OnTryAgainButtonClick()
        {
            Controller.RetryLoadData();
        }

        void UpdateContentVisibility()
        {
            // The avatar, list and slider are hidden together while loading or showing an error,
            // and come back once both views are gone.
            var hidden = loadingIndicatorView != null || errorView != null;
            avatarView.Hidden = hidden;
            ListView.Hidden = hidden;
            SetColorSliderVisibility();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (colorSlider != null)
            {
                // The slider spans the avatar view's height from its top and is centred
                // horizontally on the back button.
                colorSlider.Length = avatarView.Height;
                colorSlider.Top = avatarView.Top;
                colorSlider.CenterX = backButton.CenterX;
            }

            if (errorView != null)
            {
                errorView.Center = Size / 2f;
            }
        }
        
        protected IInteractionAnalyticEvent InitListViewAnalytics()
        {
            return (contentScrollView as UIListView).GetListInteractionAnalytics()
                .Init(GetListAnalyticsId(), GetSelectedItemContentId)
                .WithDisplayedViewName(Controller.CategoryId);
        }

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            // The header is an empty UIRect that the list does not destroy automatically. Its only
            // effect is the 192-unit height reported by GetHeaderHeight.
            autoDestroy = false;
            UIRect view = Create<UIRect>();
            view.name = "dummyHeader";
            return view;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 192f;
        }

        public virtual UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            if (Data.IsNullOrEmpty())
            {
                return null;
            }

            // Recycled items are reused by the "PartListItem" id. Only newly created items get the
            // selected label, while content, selection state and buy action are refreshed on every
            // call.
            PartListViewItem item = listView.GetRecycledItem("PartListItem") as PartListViewItem;
            if (item == null)
            {
                item = Create<PartListViewItem>();
                item.RecycleId = "PartListItem";
                item.AutoDestroy = true;
                item.SetSelectedLabel(SelectedItemText);
            }

            ListViewPath path = new ListViewPath(section, row);
            SetItem(item, Data[row]);
            item.SetSelected(listView.IsItemSelected(path));
            
            // The buy button hands this row's data to Controller.InitPurchasePart.
            item.SetBuyButtonAction(Controller.InitPurchasePart, Data[row]);

            return item;
        }

        public virtual float GetItemHeight(UIListView listView, int section, int row)
        {
            return 200f;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            return Data == null ? 0 : Data.Count;
        }

        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        public virtual void UpdateItem(UIListView listView, int section, int row)
        {
            ListViewPath path = new ListViewPath(section, row);
            // Only rows currently visible are refreshed here. Other rows get fresh content from
            // GetItem when they are requested.
            PartListViewItem item = listView.GetVisibleItem(path) as PartListViewItem;
            if (item != null)
            {
                SetItem(item, Data[row]);
                item.SetSelected(listView.IsItemSelected(path));
                
                item.SetBuyButtonAction(Controller.InitPurchasePart, Data[row]);
            }
        }
        
        /// <summary>
        /// Copies the icon, title, description, owned flag and price onto the row view.
        /// </summary>
        protected void SetItem(PartListViewItem item, IAvatarSetupListData data)
        {
            item.SetImage(data.IconUrl);
            item.SetTitle(data.Title);
            item.SetDescription(data.Description);
            item.SetOwned(data.Owned);
            item.SetPrice(data.Price);
        }
    }
}
