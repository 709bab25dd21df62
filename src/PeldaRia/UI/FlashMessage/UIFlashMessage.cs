using UnityEngine;

namespace PeldaRia.UI.FlashMessage
{
    /// <summary>
    /// A bar across the screen edge given by Location with a message and a hide button. Show hands
    /// it to the scene's FlashMessagesController; it hides itself after Timeout seconds (never
    /// when Timeout is zero) or when its hide button is clicked.
    /// </summary>
    public class UIFlashMessage : UIView
    {
        private const float Padding = 10;

        private float shownTime = -1;

        public UILabel MessageLabel { get; private set; }

        public UIButton HideButton { get; private set; }

        public string Text
        {
            get => MessageLabel.Text;
            set
            {
                MessageLabel.Text = value;
                NeedsLayoutChildren = true;
            }
        }

        public FlashMessageType Type { get; set; }

        public FlashMessageLocation Location { get; set; }

        /// <summary>
        /// Seconds the message stays up; zero keeps it until hidden.
        /// </summary>
        public float Timeout { get; set; }

        public float MinHeight { get; set; }

        public void Show()
        {
            var controller = FindObjectOfType<FlashMessagesController>();
            if (controller == null)
            {
                return;
            }

            shownTime = Time.time;
            controller.ShowMessage(this);
        }

        public void Hide()
        {
            var controller = FindObjectOfType<FlashMessagesController>();
            if (controller != null)
            {
                controller.RemoveMessage(this);
            }

            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Width the message text may take: the bar less the paddings and the hide button.
        /// </summary>
        protected virtual float GetMessageLabelPrefferedWidth()
        {
            var width = Width - Padding * 3;
            if (HideButton.Active)
            {
                width -= HideButton.Width;
            }

            return Mathf.Max(0f, width);
        }

        protected override void Initialize()
        {
            base.Initialize();
            MessageLabel = Create<UILabel>(transform, "MessageLabel");
            MessageLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            MessageLabel.Alignment = TextAnchor.MiddleLeft;

            HideButton = Create<UIButton>(transform, "HideButton");
            HideButton.Text = "OK";
            HideButton.OnClick.AddListener(Hide);
        }

        protected override void Update()
        {
            base.Update();
            if (shownTime >= 0 && Timeout > 0 && Time.time - shownTime >= Timeout)
            {
                shownTime = -1;
                Hide();
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            MessageLabel.Width = GetMessageLabelPrefferedWidth();
            MessageLabel.TrimHeight();
            var height = Mathf.Max(MinHeight, Mathf.Max(MessageLabel.Height, HideButton.Height) + Padding * 2);
            if (Height != height)
            {
                Height = height;
            }

            MessageLabel.Left = Padding;
            MessageLabel.CenterY = Height / 2;
            HideButton.Right = Width - Padding;
            HideButton.CenterY = Height / 2;
        }
    }
}
