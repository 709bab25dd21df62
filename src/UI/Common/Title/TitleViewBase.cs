/*
 * Builds a title bar with three parts: a centred icon-and-text label, a round close button at the
 * top right that calls CloseButtonAction, and a horizontal layout on the left where callers add
 * their own views. Its height is 75 on desktop and 100 elsewhere. Each layout pass matches its
 * width to the enclosing UIScreen and caps the label width so the text does not run under the
 * close button.
 */
using JetBrains.Annotations;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using Sydenor.UI.Factories;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Title
{
    public class TitleViewBase : UIRect
    {
        UIImageLabel titleLabel;
        UIRect leftSideContent;

        public int GetHeight()
        {
            return UIScreenUtil.Platform() switch
            {
                PlatformType.Desktop => 75,
                _ => 100
            };
        }
        public UIButton CloseButton { get; private set; }
        public Action CloseButtonAction { get; set; }
        public HorizontalLayoutGroup LeftSideLayout { get; private set; }


        protected override void Initialize()
        {
            base.Initialize();

            titleLabel = ImageLabelFactory.Create(transform, 36, FontTypeFace.Proportional);
            titleLabel.name = "titleLabel";
            titleLabel.Label.Color = Colors.White;
            titleLabel.RaycastTarget = false;


            CloseButton = ButtonFactory.Create(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            CloseButton.name = "CloseButton";
            CloseButton.Size = new Vector2(48, 48);
            CloseButton.Image.Size = new Vector2(25, 25);
            CloseButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
            CloseButton.BackgroundColor = Colors.Clear;
            CloseButton.OnClick.AddListener(() =>
            {
                // Read at click time, so CloseButtonAction can be set or replaced after
                // Initialize; with a null action, a click does nothing.
                CloseButtonAction?.Invoke();
            });

            leftSideContent = UIRect.Create<UIRect>(transform, "leftSideContent");

            LeftSideLayout = leftSideContent.AddComponent<HorizontalLayoutGroup>();
            LeftSideLayout.childControlHeight = false;
            LeftSideLayout.childControlWidth = false;
            LeftSideLayout.childForceExpandHeight = false;
            LeftSideLayout.childForceExpandWidth = false;
            LeftSideLayout.spacing = 10f;

            Height = GetHeight();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            UIScreen parent = GetComponentInParent<UIScreen>();
            if (parent)
            {
                Width = parent.Width;
            }

            titleLabel.Width = Width;
            titleLabel.Height = GetHeight();

            // Keeps 230 units of width free. On a bar 1000 wide, a label wider than 770 is cut to
            // 770 and switched to auto-sizing, which then stays on.
            if (titleLabel.Label.Width > Width - 230)
            {
                titleLabel.Label.Width = Width - 230;
                titleLabel.Label.EnableAutoSizing = true;
            }

            titleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
            CloseButton.Layout(1, 0, 1, 0, 0, 24, 30, 0);


            leftSideContent.Layout(0, 0, 0, 0, 30, 24, 0, 0);
        }

        public void SetTitle(string title)
        {
            titleLabel.Text = title;
            titleLabel.Size = new Vector2(Width, GetHeight());
            // Shrinks the label to fit its text, then pads it by 10 in width and 3 in height. The
            // next layout pass still cuts the width if it exceeds Width minus 230.
            titleLabel.Label.TrimSize();

            var labelSize = titleLabel.Label.Size;
            labelSize.x += 10f;
            labelSize.y += 3f;

            titleLabel.Label.Size = labelSize;
        }

        public void SetTitleIcon(Sprite icon, Vector2 iconSize)
        {
            titleLabel.Image.Sprite = icon;
            titleLabel.Image.Size = iconSize;
        }

        public void AddLeftSideContent(UIRect content)
        {
            // Reparenting under leftSideContent lets its HorizontalLayoutGroup line up the view 10
            // units from its neighbours without resizing it.
            content.Parent = leftSideContent.transform;
        }


    }
}
