/*
 * Holds one category type's headline and a vertical stack of its buttons, sized by
 * SetPreferredSize and placed by LayoutChildren. Buttons are added only through CreateButton and
 * kept in creation order.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
    public class AvatarSetupMainScreenButtonGroupView : UIView
    {
        private const float HeadlineSpacing = 48.0f;
        private const float ButtonSpacing = 16.0f;

        public IReadOnlyList<AvatarSetupMainScreenButton> Buttons => buttons;

        private UILabel headline;
        private List<AvatarSetupMainScreenButton> buttons;

        protected override void Initialize()
        {
            base.Initialize();

            buttons = new List<AvatarSetupMainScreenButton>();

            headline = LabelFactory.Create(transform, 56, Fonts.Workouts.BarlowCondensed500);
            headline.OverflowMode = TMPro.TextOverflowModes.Truncate;
            headline.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
            headline.VerticalAlignment = TMPro.VerticalAlignmentOptions.Top;
        }

        public void SetHeadline(string headlineText)
        {
            headline.Text = headlineText;
            headline.TrimSize();

            NeedsLayoutChildren = true;
        }

        public AvatarSetupMainScreenButton CreateButton(Action<string, string> action, string id, string title)
        {
            // Each button is parented to this group and added to the list, so it counts toward the
            // group's size and layout.
            AvatarSetupMainScreenButton button = UIRect.Create<AvatarSetupMainScreenButton>(transform, $"Button_{title}");
            button.Set(action, id, title);
            buttons.Add(button);

            return button;
        }

        /// <summary>
        /// The first button's height is used for every button; with a 60-unit headline and three
        /// 72-unit buttons, the height is 60 + 48 + 3 × 88 − 16 = 356. A negative forceWidth keeps
        /// the natural width, and an empty group is just the headline height plus 48.
        /// </summary>
        public void SetPreferredSize(float forceWidth = -1f)
        {
            float width, height;

            if (buttons.Count > 0)
            {
                width = buttons[0].Width;
                height = headline.Height + HeadlineSpacing + buttons.Count * (buttons[0].Height + ButtonSpacing) - ButtonSpacing;
            }
            else
            {
                width = headline.Width;
                height = headline.Height + HeadlineSpacing;
            }

            if (forceWidth >= 0f)
            {
                width = forceWidth;
            }

            Size = new Vector2(width, height);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The headline sits at the top left; the buttons start 48 units below it and follow 88
            // units apart for 72-unit buttons, each stretched to the group's width.
            headline.Position = Vector2.zero;

            for (int i = 0; i < buttons.Count; i++)
            {
                AvatarSetupMainScreenButton button = buttons[i];
                button.Top = headline.Height + HeadlineSpacing + i * (button.Height + ButtonSpacing);
                button.Width = Width;
            }
        }
    }
}
