/*
 * Draws a round workout control with a bordered dark backdrop, an icon layer inset inside it, and
 * a tooltip to the left of the icon. Pointer hover lifts the icon 8 units and fades the tooltip
 * in, while keyboard selection only fades the tooltip. Both effects are skipped while the button
 * is not interactable. The Interactable setter also dims the icon layer when the button is
 * disabled.
 */
using Sydenor.UI.Common;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Training.Controls
{
    public class WorkoutControlButton : UIButton
    {
        public const float ButtonSize = 64;

        private const float IconSize = 32;

        private const float HoverAnimationDuration = 0.05f;

        private UIImageView foreground;
        private UIView tooltipView;
        private UILabel tooltipLabel;

        /// <summary>
        /// Setting this to the value it already holds returns with no change. Setting false first
        /// runs the pointer-exit animation while the button is still interactable, so the icon
        /// drops back and the tooltip hides; once the flag flips, OnPointerExit would return early.
        /// </summary>
        public bool Interactable
        {
            get => ButtonComponent.interactable;
            set
            {
                if (value == ButtonComponent.interactable)
                {
                    return;
                }
                if (!value)
                {
                    OnPointerExit(null);
                }
                ButtonComponent.interactable = value;
                foreground.BackgroundColor = value ? Colors.Workouts.White : Colors.Workouts.White24;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(ButtonSize, ButtonSize);
            // A corner radius of 32 on a 64-unit button makes the button a circle.
            SetCornerRadius(IconSize);
            BackgroundColor = Colors.Workouts.Black16;
            BorderWidth = 1;
            BorderColor = Colors.Workouts.White64;

            foreground = UIRect.Create<UIImageView>(transform);
            foreground.Size = new Vector2(ButtonSize, ButtonSize);
            foreground.SetCornerRadius(IconSize);
            foreground.BackgroundColor = Colors.Workouts.White;
            foreground.Image.Color = Colors.Workouts.Black;
            // An inset of 16 on each side leaves a 32-unit icon inside the 64-unit layer, which
            // matches IconSize.
            foreground.Insets = new Insets(16);

            // Parented to the foreground, so the tooltip moves with the icon when it lifts on
            // hover.
            tooltipView = UIRect.Create<UIView>(foreground.transform);
            tooltipView.BackgroundColor = Colors.Workouts.Black40;
            tooltipView.SetCornerRadius(4);
            // The tooltip ignores raycasts, so it does not take pointer events even when it is
            // invisible at alpha 0.
            tooltipView.RaycastTarget = false;
            tooltipView.Alpha = 0;
            tooltipLabel = Factories.LabelFactory.Create(tooltipView.transform, 16, Fonts.Workouts.Roboto400);
            tooltipLabel.Color = Colors.Workouts.White;

            this.AddComponent<MouseOverPointer>();
        }

        public void SetIcon(Sprite sprite)
        {
            foreground.Sprite = sprite;
        }

        public void SetTooltipText(string text)
        {
            tooltipLabel.Text = text;
            // Trimming the label here gives LayoutChildren the text width it uses to size the
            // tooltip.
            tooltipLabel.TrimSize();
        }

        protected override void LayoutChildren()
        {
            // The tooltip is 16 wider than the label and 32 high, with its right edge 16 left of
            // the icon. For example, a 100-wide label gives a 116 by 32 tooltip.
            tooltipView.Size = new Vector2(tooltipLabel.Width + 16, IconSize);
            tooltipLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            tooltipView.Layout(0, 0.5f, 1, 0.5f, 0, 0, 0, 0);
            tooltipView.Right = foreground.Left - 16;
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            if (!Interactable)
            {
                return;
            }

            foreground.SetPositionAnimated(new Vector2(0, -8), HoverAnimationDuration);
            tooltipView.SetAlphaAnimated(1, HoverAnimationDuration);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            if (!Interactable)
            {
                return;
            }

            foreground.SetPositionAnimated(Vector2.zero, HoverAnimationDuration);
            tooltipView.SetAlphaAnimated(0, HoverAnimationDuration);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            if (!Interactable)
            {
                return;
            }

            tooltipView.SetAlphaAnimated(1, HoverAnimationDuration);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            if (!Interactable)
            {
                return;
            }

            tooltipView.SetAlphaAnimated(0, HoverAnimationDuration);
        }
    }
}
