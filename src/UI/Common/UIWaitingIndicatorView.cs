/*
 * Busy overlay placed over a target view. It covers the target with a translucent dark panel,
 * spins a sandglass icon sized to the space available, and can show a message, a percentage and a
 * cancel button. Callers attach it with SetTarget, then toggle it with Show and Hide. Show also
 * brings it to the front and sets the mouse pointer over it. Once the view is destroyed, Show and
 * Hide return without acting.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Common
{
    public class UIWaitingIndicatorView : UIView
    {
        private const string WaitingIconSmallPath = "Images/Icons/sandglass-small";
        private const string WaitingIconMediumPath = "Images/Icons/sandglass-medium";
        private const string WaitingIconLargePath = "Images/Icons/sandglass-large";
        /// <summary>
        /// Added on each FixedUpdate call, so the spin follows the fixed timestep rather than the
        /// rendered frame rate.
        /// </summary>
        private const float RotationSpeed = 5.0F; // Degrees per frame!

        private UIImage icon;
        private bool isStarted;
        private float rotationPhase;

        // Three different sizes of icons, depending on the expect size of the indicator.
        private Sprite iconSmall;
        private Sprite iconMedium;
        private Sprite iconLarge;

        /// <summary>
        /// Set by SetTarget, which must run before the first layout pass because LayoutChildren
        /// reads the target's size.
        /// </summary>
        private UIRect target;
        private UILabel label;
        private UILabel labelValue;
        public UIButton cancelButton;
        private UnityAction cancelAction;
        private MouseOverPointer pointerComponent;

        private bool destroyed = false;

        protected override void Initialize()
        {
            base.Initialize();
            iconSmall = Resources.Load<Sprite>(WaitingIconSmallPath);
            iconMedium = Resources.Load<Sprite>(WaitingIconMediumPath);
            iconLarge = Resources.Load<Sprite>(WaitingIconLargePath);

            icon = UIRect.Create<UIImage>(transform, "icon");
            // A centred pivot makes the rotation in FixedUpdate spin the icon in place.
            icon.RectTransform.pivot = new Vector2(0.5f, 0.5f);

            Hidden = true;
            BackgroundColor = new UnityEngine.Color(0.15f, 0.15f, 0.15f, 0.8f);

            label = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            label.Font = Fonts.WorkSansBold;
            label.Color = Colors.Yellow;

            labelValue = LabelFactory.Create(transform, 20, FontTypeFace.Proportional);
            labelValue.Font = Fonts.WorkSansBold;
            labelValue.Color = Colors.Yellow;

            cancelButton = ButtonFactory.CreateOrange(transform, I18n.Dashboard.Get("cancelButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
            cancelButton.name = "cancelButton";

            pointerComponent = AddComponent<MouseOverPointer>();
        }

        protected override void Start()
        {
            // A Show call made before Start skips reordering the siblings, so the reordering is done
            // here once the view has started.
            isStarted = true;
            if (!Hidden)
            {
                transform.SetAsLastSibling();
            }
        }

        protected override void OnDestroy()
        {
            destroyed = true;
        }

        protected virtual void FixedUpdate()
        {
            if (!Hidden)
            {
                rotationPhase += RotationSpeed;
                icon.RectTransform.rotation = Quaternion.Euler(0, 0, rotationPhase);
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Size = target.Size;

            // A button target is a sibling rather than the parent (see SetTarget), so the overlay
            // copies its position to sit on top of it.
            if (target is UIButton)
            {
                Position = target.Position;
            }

            // Rounded corners are copied only when the target does not mask its children.
            if (target is UIView targetUIView && !targetUIView.MaskChildren)
            {
                CornerRadius = targetUIView.CornerRadius;
            }

            var maxSize = Mathf.Min(Size.x, Size.y);

            // Picks the largest sandglass whose width fits twice into the shorter side. For
            // example, with a large sprite 64 wide, a 200x100 overlay uses it only if 100 > 128;
            // otherwise it falls back to the medium or small sprite by the same test.
            if (maxSize > iconLarge.rect.width * 2)
            {
                icon.Sprite = iconLarge;
            }
            else if (maxSize > iconMedium.rect.width * 2)
            {
                icon.Sprite = iconMedium;
            }
            else
            {
                icon.Sprite = iconSmall;
            }

            icon.Size = icon.Sprite.rect.size;
            icon.Left = Size.x * 0.5f;
            icon.Top = Size.y * 0.5f;

            if (!string.IsNullOrEmpty(label.Text))
            {
                label.Width = Width;
                label.FontSize = 19;
                label.TrimSize();
                icon.Top -= label.Height * 0.5f; // move icon up, to make space for label

                label.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
                label.Top = icon.Bottom + label.Height * 0.5f - icon.Height * icon.RectTransform.pivot.y;

                // The value line spans the parent's width and is 1.5 times the label's height,
                // sitting 5 units under the label.
                labelValue.Size = new Vector2(ParentSize.x, label.Height * 1.5f);
                labelValue.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
                labelValue.Top = label.Bottom + 5;
                labelValue.TextComponent.alignment = TMPro.TextAlignmentOptions.Center;
            }

            cancelButton.Layout(0.5f, 0, 0.5f, 0, 0, icon.Bottom, 0, 0);
        }

        public void SetTarget(UIRect target)
        {
            this.target = target;
            if (!Hidden)
            {
                // Re-targeting a visible overlay hides it, so the caller must call Show again.
                Hide();
            }

            if (target is UIButton)
            {
                // For a button the overlay is not placed inside it; it is placed under the button's
                // parent instead.
                transform.SetParent(target.transform.parent);
            }
            else
            {
                transform.SetParent(target.transform);
            }

            // Reset after reparenting so the overlay starts at the origin of its new parent; a
            // button target's position is copied later in LayoutChildren.
            Position = Vector2.zero;
        }

        public void SetLabel(string text, float value = 0f)
        {
            // Trims before comparing, so text that differs only in surrounding whitespace causes
            // no relayout; a null text throws here.
            text = text.Trim();
            if (label.Text != text)
            {
                label.Text = text;
                NeedsLayoutChildren = true;
            }

            // display a percentage value if value is greater than zero
            if (value > 0f)
            {
                // The value is a fraction: 0.456 becomes "46 %", and 0 or below clears the line.
                labelValue.Text = (value * 100f).ToString("0") + " %";
            }
            else
            {
                labelValue.Text = "";
            }
        }

        /// <summary>
        /// If provided, updates the cancel action, replacing any previous cancel actions. Provide null to hide the cancel button and clear any previous cancel action.
        /// </summary>
        public void Show(UnityAction cancelAction = null)
        {
            if (destroyed)
            {
                return;
            }

            // but checks if the cancel action changed
            if (Hidden || this.cancelAction != cancelAction)
            {
                this.cancelAction = cancelAction;
                this.Hidden = false;
                this.NeedsLayoutChildren = true;

                if (isStarted)
                {
                    // As the last sibling, the overlay draws on top of the other children; before
                    // Start, this step is left to Start.
                    this.transform.SetAsLastSibling();
                }
                // All listeners are removed first, so only the action from the latest Show stays
                // on the button.
                cancelButton.OnClick.RemoveAllListeners();
                if (cancelAction != null)
                {
                    cancelButton.OnClick.AddListener(cancelAction);
                }
                cancelButton.Hidden = cancelAction == null;

                pointerComponent.Pointer = MousePointerType.Sanduhr;
            }
        }

        public void Hide()
        {
            if (destroyed)
            {
                return;
            }
            Hidden = true;
        }
    }

}
