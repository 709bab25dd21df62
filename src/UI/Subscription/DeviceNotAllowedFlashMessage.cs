/*
 * Shows a flash message with localized text saying the device is not allowed under the
 * subscription, plus an optional help button placed to the left of the hide button. Set swaps the
 * help button's click action and shows the button only while an action is set. The label-width
 * override shrinks the message so it leaves room for the button.
 */
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using Sydenor.UI.Common;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Subscription
{
    public class DeviceNotAllowedFlashMessage : UIFlashMessage
    {
        private const float ButtonSpace = 10f;
        
        public UIButton HelpButton { get; private set; }

        private UnityAction helpButtonAction;

        protected override void Initialize()
        {
            base.Initialize();

            Text = I18n.Dashboard.Get("subscriptionLimitedAccessDeviceNotAllowedMessage");
            
            HelpButton = UIRect.Create<UIButton>(transform, "HelpButton");
            HelpButton.Label.Text = I18n.General.Get("help");
            HelpButton.SetPreferredWidth();
            HelpButton.Height = HideButton.Height;
            // Hide stays attached for good, because Set only removes its own earlier action, so a
            // help click always closes the message as well.
            HelpButton.OnClick.AddListener(Hide);

            HelpButton.AddComponent<MouseOverPointer>();
        }

        public void Set(UnityAction action)
        {
            if(helpButtonAction != null) {
                HelpButton.OnClick.RemoveListener(helpButtonAction);    
            }
            
            if(action != null) {
                HelpButton.OnClick.AddListener(action);
            }

            HelpButton.Active = action != null;
            helpButtonAction = action;
        }

        protected override float GetMessageLabelPrefferedWidth()
        {
            var width = base.GetMessageLabelPrefferedWidth();
            if (HelpButton.Active)
            {
                width -= HelpButton.Width + ButtonSpace;
            }
            
            // Clamped so a wide button can't produce a negative width. For example, a base width
            // of 80 with a 90-wide button gives 80 - 100 = -20, which becomes 0.
            return Mathf.Max(0f, width);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            HelpButton.Right = HideButton.Left - ButtonSpace;
            HelpButton.CenterY = HideButton.CenterY;
        }
    }
}
