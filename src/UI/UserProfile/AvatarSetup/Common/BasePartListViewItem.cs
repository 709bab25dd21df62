using Sydenor.UI.Common;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PeldaRia.Debugging;
using Sydenor.UI.Factories;
using Sydenor.Backend.Avatar.Model;
using Application = UnityEngine.Device.Application;

namespace Sydenor.UI.UserProfile.AvatarSetup.Common
{
    /// <summary>
    /// Base list row with an image, a title, a description, and either an owned label or a price
    /// buy button on the right.
    /// </summary>
    public class BasePartListViewItem : UIListViewItem
    {
        const string CoinIconPath = "Images/Workouts/sydenor-coin";
        /// <summary>
        /// The default row height is 200, with a 16 px inset each side, leaving 168 px of content
        /// height.
        /// </summary>
        public const int DefaultHeight = 200;
        public const int ContentInset = 16;
        protected const int RightInset = 32;
        const int ImageSize = 104;
        
        protected UIView contentView;
        protected Button button;
        protected UICachedRawImageView imageView;
        protected UILabel titleLabel;
        protected UILabel descriptionLabel;
        protected UILabel ownedLabel;
        protected UIButton buyButton;
        protected bool owned = false;
        
        public bool IsSelected { get; private set; }

        public override Selectable SelectableComponent => button;

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Clear;
            // The outer row is transparent so only the rounded content view shows.
            Height = DefaultHeight;
            
            contentView = UIRect.Create<UIView>(transform);
            contentView.name = "contentView";
            contentView.BackgroundColor = Colors.Workouts.Surface;
            contentView.SetCornerRadius(8);
            contentView.AddComponent<MouseOverPointer>();
            
            button = contentView.AddComponent<Button>();
            // Selection goes through the button, because the pointer and submit handlers below are
            // empty so a click is not handled twice.
            button.onClick.AddListener(Select);
            
            imageView = UIRect.Create<UICachedRawImageView>(contentView.transform);
            imageView.name = "imageView";
            imageView.Size = new Vector2(ImageSize, ImageSize);
            // The image hides until it has loaded, to avoid a flash of an empty texture.
            imageView.Loaded = () =>  {
                UpdateImageViewColor();

                NeedsLayoutChildren = true;
            };
            
            titleLabel = LabelFactory.Create(contentView.transform, ContentInset);
            titleLabel.name = "titleLabel";
            titleLabel.EnableWordWrapping = true;
            titleLabel.OverflowMode = TMPro.TextOverflowModes.Truncate;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            titleLabel.Color = Colors.Workouts.White;
            titleLabel.Font = Fonts.Workouts.Roboto700;
            titleLabel.FontSize = 24;
				
            descriptionLabel = LabelFactory.Create(contentView.transform, ContentInset);
            descriptionLabel.name = "descriptionLabel";
            descriptionLabel.EnableWordWrapping = true;
            descriptionLabel.OverflowMode = TMPro.TextOverflowModes.Truncate;
            descriptionLabel.Alignment = TextAnchor.MiddleLeft;
            descriptionLabel.Color = Colors.Workouts.Light;
            descriptionLabel.Font = Fonts.Workouts.Roboto400;
            descriptionLabel.FontSize = 18;

            ownedLabel = LabelFactory.Create(contentView.transform, ContentInset, Fonts.Workouts.Roboto700);
            ownedLabel.name = "ownedLabel";
            ownedLabel.Color = Colors.Workouts.White40;
            ownedLabel.Text = I18n.General.Get("owned");

            var buySprite = Resources.Load<Sprite>(CoinIconPath);
            // The price text is set later; an empty text keeps the button hidden.
            buyButton = ButtonFactory.Workouts.CreateMalachite(contentView.transform, "", buySprite, ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain);
            buyButton.name = "buyButton";
            buyButton.IconPosition = IconPosition.Right;
            buyButton.Image.Size = new Vector2(24, 24);
            buyButton.Image.Color = Colors.White;
            buyButton.Hidden = true;
              
            UpdateSelected();
        }
        
        public void SetImage(string url)
        {
            imageView.Url = url;
            UpdateImageViewColor();
        }

        public void SetImage(Texture2D texture)
        {
            imageView.RawImage.Texture = texture;
            // A texture set directly counts as loaded, so it is shown at once.
            imageView.Color = Color.white;
        }

        public void SetTitle(string text)
        {
            titleLabel.Text = text;
            NeedsLayoutChildren = true;
        }

        public void SetDescription(string text)
        {
            descriptionLabel.Text = text;
            NeedsLayoutChildren = true;
        }

        public void SetOwned(bool owned)
        {
            this.owned = owned;
            UpdateVisibility();
        }

        public void SetPrice(int? price)
        {
            if (price.HasValue)
            {
                buyButton.Text = price.Value.ToString();
            }
            else
            {
                buyButton.Text = string.Empty;
            }
            
            UpdateVisibility();
            NeedsLayoutChildren = true;
        }

        void UpdateVisibility()
        {
            // The owned label hides on the selected row; the buy button shows only for unowned
            // parts with a price.
            ownedLabel.Hidden = !owned || IsSelected;
            buyButton.Hidden = owned || string.IsNullOrEmpty(buyButton.Text);
            UpdateSelected();
        }

        public void SetBuyButtonAction(System.Action<IAvatarSetupListData> buyButtonAction, IAvatarSetupListData part)
        {
            buyButton.OnClick.RemoveAllListeners();
            // Removes earlier listeners so a recycled row fires only for its current part.
            buyButton.OnClick.AddListener(() => buyButtonAction(part));
        }

        public virtual void SetSelected(bool selected)
        {
            // Skips redundant refreshes when the selection state has not changed.
            if (IsSelected == selected)
            {
                return;
            }
            
            IsSelected = selected;
            UpdateVisibility();
        }
        
        /// <summary>
        /// Intentionally empty; activation is handled by the button's onClick.
        /// </summary>
        public override void OnPointerClick(PointerEventData eventData) { }
        public override void OnSubmit(BaseEventData eventData) { }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var itemHeight = GetContentViewHeight();
            
            contentView.Size = new Vector2(Width, itemHeight);
            contentView.Center = Size / 2;
            
            // The image sits 32 px from the left, and the labels start 48 px after the image's
            // right edge.
            imageView.TrimSize(ImageSize, ImageSize);
            imageView.Left = RightInset;
            imageView.CenterY = itemHeight / 2;
            
            // add a little bit of space from the image right side
            var labelsLeft = imageView.Right + (ContentInset + RightInset);
            
            // Clamped at zero so very narrow rows never get a negative width.
            float labelWidth = Mathf.Max(0, GetMaxTitleLabelRight() - labelsLeft);
            titleLabel.TrimSize();
            titleLabel.Width = labelWidth;
            titleLabel.Left = labelsLeft;
            
            labelWidth = Mathf.Max(0, GetMaxDescriptionLabelRight() - labelsLeft);
            descriptionLabel.TrimSize(labelWidth);
            descriptionLabel.Left = labelsLeft;

            bool isTitleLabelVisible = titleLabel.Text.Length > 0;
            bool isDescriptionLabelVisible = descriptionLabel.Text.Length > 0;
            // when we have both title and description then we need to layout them inside their content area
            // depending on their sizes
            if (isTitleLabelVisible && isDescriptionLabelVisible)
            {
                var descriptionLabelTopInset = ContentInset;
                var labelsTopInset = 24f;
                // available height = height without top and bottom inset without title height and description top inset
                var descriptionLabelHeight = Mathf.Max(0, itemHeight - 2 * labelsTopInset - descriptionLabelTopInset - titleLabel.Height);
                if (descriptionLabel.Height > descriptionLabelHeight)
                {
                    // when description overflows available height then we resize it to fit and its text gets truncated
                    descriptionLabel.Height = descriptionLabelHeight;
                }

                var contentH = titleLabel.Height + descriptionLabelTopInset + descriptionLabel.Height;
                // Centers the title and description together as one block within the row.
                titleLabel.Top = (itemHeight - contentH) / 2;

                descriptionLabel.Top = titleLabel.Bottom + descriptionLabelTopInset;
            }
            else if (isTitleLabelVisible)
            {
                titleLabel.CenterY = itemHeight / 2;
            }
            else if (isDescriptionLabelVisible)
            {
                descriptionLabel.CenterY = itemHeight / 2;
            }
            
            ownedLabel.TrimSize();
            ownedLabel.CenterY = contentView.Height / 2;
            // The owned label and buy button are fixed offsets from the right edge, so they
            // overlap long labels unless subclasses shrink the label limits.
            ownedLabel.Right = Width - 90;
            
            buyButton.SetPreferredWidth();
            buyButton.CenterY = contentView.Height / 2;
            buyButton.Right = Width - 56;
        }

        protected virtual float GetMaxTitleLabelRight()
        {
            return Width - RightInset;
        }

        protected virtual float GetMaxDescriptionLabelRight()
        {
            return Width - RightInset;
        }
        
        /// <summary>
        /// Subclasses override this for taller rows; it must stay non-negative.
        /// </summary>
        protected virtual float GetContentViewHeight()
        {
            return Height - 2 * ContentInset;
        }

        protected virtual void UpdateSelected()
        {
            if (IsSelected)
            {
                contentView.BorderWidth = 2;
                contentView.BorderColor = Colors.Workouts.Jonquil;
            }
            else
            {
                contentView.BorderWidth = 0;
                contentView.BorderColor = Colors.Clear;
            }
        }
        
        void UpdateImageViewColor()
        {
            if (imageView.IsLoaded)
            {
                imageView.Color = Color.white;
            }
            else
            {
                // Clears any old texture so a recycled row does not show the previous image while
                // loading; the background color makes it blend in.
                imageView.Texture = null;
                imageView.Color = BackgroundColor;
            }
        }
    }
}
