/*
 * Gives cards a shared surface look and a placeholder mode that lays a tinted overlay view over
 * the card. The overlay is created only the first time IsPlaceholder is set to true, and each
 * layout pass sizes it to the whole card. While the card is a placeholder, its hover pointer and
 * SelectableCard components, when present, are switched off.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Common.Cards
{
    public abstract class CardBase : UIView
    {
        private static readonly Color PlaceholderColor = Colors.Workouts.Surface;

        private UIView placeholder;

        /// <summary>
        /// Used for darkening the color of the placeholder behind the card
        /// </summary>
        public float PlaceholderColorCoefficient { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Workouts.Surface;
            SetCornerRadius(16);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (placeholder != null)
            {
                placeholder.Size = Size;
                placeholder.Position = Vector2.zero;
            }
        }

        public bool IsPlaceholder
        {
            // Reads false both before the overlay exists and after it has been deactivated.
            get => placeholder != null && placeholder.Active;
            protected set
            {
                if (value)
                {
                    if (placeholder == null)
                        CreatePlaceholder();

                    var placeholderColor = PlaceholderColor;
                    // A higher coefficient makes the overlay more transparent: 0 gives alpha 1, 2
                    // gives 1 - 0.3 = 0.7, anything from about 6.67 up clamps to 0, and negative
                    // values clamp to 1.
                    placeholderColor.a = Mathf.Clamp01(1f - PlaceholderColorCoefficient * 0.15f);
                    placeholder.BackgroundColor = placeholderColor;
                    placeholder.Active = true;
                    // Moving the overlay last makes it draw above every other child, and the
                    // layout request then sizes it to the card.
                    placeholder.SetAsLastSibling();
                    NeedsLayoutChildren = true;
                }
                else if (placeholder != null)
                    placeholder.Active = false;

                var hoverPointer = GetComponent<MouseOverPointer>();
                if (hoverPointer != null)
                    hoverPointer.enabled = !value;

                var selectableTile = GetComponent<SelectableCard>();
                if (selectableTile != null)
                    selectableTile.enabled = !value;
            }
        }

        private void CreatePlaceholder()
        {
            placeholder = Create<UIView>(transform, "placeholder");
            placeholder.BackgroundColor = Colors.Workouts.Surface;
            placeholder.SetCornerRadius(16);
            placeholder.Active = false;
        }
    }
}
