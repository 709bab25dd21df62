using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A view with a Button component, an icon image and a label. The icon and the label sit
    /// side by side, Space apart (icon first unless IconPosition is Right), centred between
    /// LeftInset and RightInset; SetPreferredWidth sizes the button to that content, clamped to
    /// MinWidth and MaxWidth.
    /// </summary>
    public class UIButton : UIView, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        private Button buttonComponent;
        private IconPosition iconPosition;
        private float space = 8;
        private float leftInset = 16;
        private float rightInset = 16;

        public Button ButtonComponent
        {
            get
            {
                if (buttonComponent == null)
                {
                    buttonComponent = GetComponent<Button>() ?? gameObject.AddComponent<Button>();
                    buttonComponent.targetGraphic = ImageComponent;
                }

                return buttonComponent;
            }
        }

        public Button.ButtonClickedEvent OnClick => ButtonComponent.onClick;

        /// <summary>
        /// Raised when the button gets the keyboard or controller focus.
        /// </summary>
        public UnityEvent<UIButton> OnSelected { get; } = new UnityEvent<UIButton>();

        public UILabel Label { get; private set; }

        /// <summary>
        /// The icon; hidden while no sprite is set.
        /// </summary>
        public UIImage Image { get; private set; }

        public string Text
        {
            get => Label.Text;
            set
            {
                Label.Text = value;
                NeedsLayoutChildren = true;
            }
        }

        public Sprite Icon
        {
            get => Image.Sprite;
            set
            {
                Image.Sprite = value;
                Image.Active = value != null;
                NeedsLayoutChildren = true;
            }
        }

        public IconPosition IconPosition
        {
            get => iconPosition;
            set
            {
                iconPosition = value;
                NeedsLayoutChildren = true;
            }
        }

        /// <summary>
        /// Gap between the icon and the label.
        /// </summary>
        public float Space
        {
            get => space;
            set
            {
                space = value;
                NeedsLayoutChildren = true;
            }
        }

        public float LeftInset
        {
            get => leftInset;
            set
            {
                leftInset = value;
                NeedsLayoutChildren = true;
            }
        }

        public float RightInset
        {
            get => rightInset;
            set
            {
                rightInset = value;
                NeedsLayoutChildren = true;
            }
        }

        public float MinWidth { get; set; }

        /// <summary>
        /// Upper bound for SetPreferredWidth; zero means none.
        /// </summary>
        public float MaxWidth { get; set; }

        public bool Interactable
        {
            get => ButtonComponent.interactable;
            set => ButtonComponent.interactable = value;
        }

        /// <summary>
        /// Width of the icon, the gap and the label together.
        /// </summary>
        public float ContentWidth
        {
            get
            {
                var iconShown = Image.Active && Image.Sprite != null;
                var labelShown = Label.Active && Label.Text.Length > 0;
                var width = (iconShown ? Image.Width : 0) + (labelShown ? Label.Width : 0);
                return iconShown && labelShown ? width + Space : width;
            }
        }

        /// <summary>
        /// Sizes the button to its icon and label plus the insets, within MinWidth and MaxWidth.
        /// </summary>
        public virtual void SetPreferredWidth()
        {
            var width = Mathf.Max(LeftInset + ContentWidth + RightInset, MinWidth);
            if (MaxWidth > 0)
            {
                width = Mathf.Min(width, MaxWidth);
            }

            Width = width;
            NeedsLayoutChildren = true;
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            OnSelected.Invoke(this);
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            ImageComponent.color = Color.white;
            _ = ButtonComponent;

            Image = Create<UIImage>(transform, "Image");
            Image.Active = false;

            Label = Create<UILabel>(transform, "Label");
            Label.Alignment = TextAnchor.MiddleCenter;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var iconShown = Image.Active && Image.Sprite != null;
            var labelShown = Label.Active && Label.Text.Length > 0;
            var left = LeftInset + (Width - LeftInset - RightInset - ContentWidth) / 2;
            var centerY = Height / 2;

            if (IconPosition == IconPosition.Right)
            {
                if (labelShown)
                {
                    Label.Left = left;
                    Label.CenterY = centerY;
                    left = Label.Right + Space;
                }

                if (iconShown)
                {
                    Image.Left = left;
                    Image.CenterY = centerY;
                }
            }
            else
            {
                if (iconShown)
                {
                    Image.Left = left;
                    Image.CenterY = centerY;
                    left = Image.Right + Space;
                }

                if (labelShown)
                {
                    Label.Left = left;
                    Label.CenterY = centerY;
                }
            }
        }
    }
}
