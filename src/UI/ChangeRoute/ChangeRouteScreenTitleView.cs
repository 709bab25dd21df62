/*
 * Title bar with a back button at the left, search and cancel buttons sharing the same right-hand
 * spot, and a title label centred between them. The buttons only invoke the assignable Action
 * properties, so their behaviour is set by the owner. The bar is 75 high on desktop and 100
 * elsewhere. SetTitle sizes the label to its text, and LayoutChildren fits the label into the gap
 * between the buttons, enabling auto sizing when the text is too long.
 */
namespace Sydenor.UI.ChangeRoute
{
    using System;
    using Sydenor.UI.Common;
    using Sydenor.UI.Factories;
    using UnityEngine;
    using PeldaRia.UI;
    using PeldaRia.UI.Util;

    public class ChangeRouteScreenTitleView : UIRect
    {
        private const string SearchButtonIconPath = "Images/Icons/search-2";
        private const string ArrowButtonBackIconPath = "Images/Common/arrow-left";

        private UIImageLabel titleLabel;

        public UIButton BackButton { get; private set; }
        public Action BackButtonAction { get; set; }

        public UIButton SearchButton { get; private set; }
        public Action SearchButtonAction { get; set; }

        public UIButton CancelButton { get; private set; }
        public Action CancelButtonAction { get; set; }

        /// <summary>
        /// Returns 75 on desktop and 100 on every other platform. Initialize and LayoutChildren
        /// both use it for the bar and the label height.
        /// </summary>
        public int GetHeight()
        {
            if (UIScreenUtil.Platform() != PlatformType.Desktop) return 100;
            return 75;
        }

        protected override void Initialize()
        {
            base.Initialize();

            titleLabel = ImageLabelFactory.Create(transform, 36, FontTypeFace.Proportional);
            titleLabel.name = "titleLabel";
            titleLabel.Label.Color = Colors.White;
            titleLabel.RaycastTarget = false;

            BackButton = ButtonFactory.Create(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            BackButton.name = "BackButton";
            BackButton.Size = new Vector2(40, 40);
            BackButton.Image.Size = new Vector2(40, 40);
            BackButton.Icon = Resources.Load<Sprite>(ArrowButtonBackIconPath);
            BackButton.BackgroundColor = Colors.Clear;
            BackButton.OnClick.AddListener(() =>
            {
                // Clicks are ignored until the owner assigns the action.
                BackButtonAction?.Invoke();
            });

            SearchButton = ButtonFactory.CreateBlue(transform, I18n.General.Get("search"), Resources.Load<Sprite>(SearchButtonIconPath));
            SearchButton.name = "SearchButton";
            SearchButton.AddComponent<MouseOverPointer>();
            SearchButton.Image.Size = new Vector2(18, 18);
            SearchButton.OnClick.AddListener(() =>
            {
                SearchButtonAction?.Invoke();
            });

            CancelButton = ButtonFactory.CreateOrange(transform, I18n.General.Get("cancelButton"));
            // Cancel starts hidden; the owner swaps it with the search button when search mode
            // changes.
            CancelButton.Active = false;
            CancelButton.OnClick.AddListener(() =>
            {
                CancelButtonAction?.Invoke();
            });

            Height = GetHeight();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var buttonSize = SearchButton.Height;
            // Centres the buttons vertically. For a 45-high button in a 75-high bar, the margin is
            // (75 - 45) / 2 = 15; fractions are truncated.
            var buttonMargin = (int)((GetHeight() - buttonSize) / 2);
            var centerMargin = 16;

            BackButton.Left = buttonMargin;
            BackButton.Top = buttonMargin;

            SearchButton.Right = Width - buttonMargin;
            SearchButton.Top = buttonMargin;

            CancelButton.Right = Width - buttonMargin;
            CancelButton.Top = buttonMargin;

            titleLabel.Height = GetHeight();

            var trimmedSize = titleLabel.Label.GetTrimmedSize().x;
            // The space the title may use lies between the back button's right edge and the search
            // button's left edge, minus 16.
            var maxTitleWidth = SearchButton.Left - BackButton.Right - centerMargin;

            if (trimmedSize <= maxTitleWidth)
            {
                titleLabel.Width = trimmedSize;
                titleLabel.Label.Width = trimmedSize;
            }
            else
            {
                // Too-long titles are clamped to the gap and auto sizing is turned on. trimmedSize
                // is then set to the gap so the centring below adds no extra offset.
                titleLabel.Width = maxTitleWidth;
                titleLabel.Label.Width = maxTitleWidth;
                titleLabel.Label.EnableAutoSizing = true;
                trimmedSize = maxTitleWidth;
            }

            // Centres the title in the gap. With back's right edge at 55 and search's left edge at
            // 855, the gap is 784; a 400-wide title gets left = 55 + 192 + 8 = 255.
            titleLabel.Left = BackButton.Right + (maxTitleWidth - trimmedSize) / 2 + (centerMargin / 2);
        }

        /// <summary>
        /// Lays the label over the full bar, trims it to the text and then adds 10 of width and 3
        /// of height. LayoutChildren later reads that trimmed size.
        /// </summary>
        public void SetTitle(string title)
        {
            titleLabel.Text = title;

            titleLabel.Size = new Vector2(Width, GetHeight());
            titleLabel.Label.TrimSize();

            var titleSize = titleLabel.Label.Size;
            titleSize.x += 10;
            titleSize.y += 3;
            titleLabel.Label.Size = titleSize;
        }

        public void SetTitleIcon(Sprite icon, Vector2 iconSize)
        {
            titleLabel.Image.Sprite = icon;
            titleLabel.Image.Size = iconSize;
        }
    }
}
