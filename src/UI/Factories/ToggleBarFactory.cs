/*
 * Builds segmented toggle bars in a default look and a Workouts look. Both register an OnItemAdded
 * listener before adding the text items, so each item is colored as it is created. They then set
 * the height and bar style and fit the width to the content. Only the default look styles the item
 * labels.
 */
using PeldaRia.UI;
using PeldaRia.UI.ToggleBar;
using Sydenor.UI.Common;

namespace Sydenor.UI.Factories
{
    public static class ToggleBarFactory
    {
        public const float Height = 44;
        public const float Inset = 20;
        public const float CornerRadius = float.MaxValue; // fully rounded

        public static UIToggleBar Create(UnityEngine.Transform parent, params string[] texts)
        {
            var toggleBar = UIRect.Create<UIToggleBar>(parent);

            // Must be registered before AddTextItems, or the items would miss this styling. Items
            // that are not text items get only the colors.
            toggleBar.OnItemAdded.AddListener(item =>
            {
                item.Background.BackgroundColor = Colors.Black;
                item.Foreground.BackgroundColor = Colors.Blue;

                var textItem = item as UIToggleBarTextItem;
                if (textItem != null)
                {
                    LabelFactory.SetStyle(textItem.Label, 16, FontTypeFace.Proportional);
                }
            });

            toggleBar.AddTextItems(texts);

            toggleBar.Height = Height;

            SetStyle(toggleBar);

            // The width is fitted last, once the items, height and inset are in place.
            toggleBar.SetPreferredWidth();
            toggleBar.AddComponent<MouseOverPointer>();

            return toggleBar;
        }

        public static void SetStyle(UIToggleBar toggleBar)
        {
            toggleBar.Inset = Inset;
            toggleBar.SetCornerRadius(CornerRadius);
            // Children are masked to the bar, so the items are clipped to its fully rounded
            // outline.
            toggleBar.MaskChildren = true;
        }

        public static class Workouts
        {
            public const float Height = 52;

            public static UIToggleBar Create(UnityEngine.Transform parent, params string[] texts)
            {
                var toggleBar = UIRect.Create<UIToggleBar>(parent);

                toggleBar.OnItemAdded.AddListener(item =>
                {
                    // Items use an 8-unit radius, the same as the bar's own corners.
                    item.Background.BackgroundColor = Colors.Workouts.Surface;
                    item.Foreground.BackgroundColor = Colors.Workouts.White;
                    item.Background.SetCornerRadius(8);
                    item.Foreground.SetCornerRadius(8);
                });

                toggleBar.AddTextItems(texts);

                toggleBar.Height = Height;

                SetStyle(toggleBar);

                toggleBar.SetPreferredWidth();
                toggleBar.AddComponent<MouseOverPointer>();

                return toggleBar;
            }

            public static void SetStyle(UIToggleBar toggleBar)
            {
                // No inset and no spacing between items; InnerOffset (4, 4) is the only offset
                // applied to them.
                toggleBar.Inset = 0;
                toggleBar.Space = 0;
                toggleBar.BackgroundColor = Colors.Workouts.Surface;
                toggleBar.SetCornerRadius(8f);
                toggleBar.InnerOffset = new UnityEngine.Vector2(4, 4);
            }
        }
    }
}
