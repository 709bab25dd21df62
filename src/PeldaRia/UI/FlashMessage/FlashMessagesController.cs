using System.Collections.Generic;
using PeldaRia.UI.Controller;

namespace PeldaRia.UI.FlashMessage
{
    /// <summary>
    /// Holds the flash messages shown over the screens: bottom messages stack up from the bottom
    /// edge, top messages down from the top edge, each across the whole width.
    /// </summary>
    public class FlashMessagesController : MonoBehaviourWithLog
    {
        private readonly List<UIFlashMessage> messages = new List<UIFlashMessage>();

        /// <summary>
        /// Adds the message over the screens; a message already shown keeps its place.
        /// </summary>
        public void ShowMessage(UIFlashMessage message)
        {
            message.Parent = transform;
            var height = message.Height;
            message.Stretch();
            message.Height = height;
            message.LayoutChildrenIfNeeded();
            if (!messages.Contains(message))
            {
                messages.Add(message);
            }

            LayoutMessages();
        }

        public void RemoveMessage(UIFlashMessage message)
        {
            if (messages.Remove(message))
            {
                LayoutMessages();
            }
        }

        public void HideAllMessagesWithoutDelay()
        {
            foreach (var message in messages)
            {
                if (message != null)
                {
                    Destroy(message.gameObject);
                }
            }

            messages.Clear();
        }

        private void LayoutMessages()
        {
            var top = 0f;
            var bottom = UIRect.GetSize((UnityEngine.RectTransform)transform).y;
            for (var i = messages.Count - 1; i >= 0; i--)
            {
                var message = messages[i];
                if (message.Location == FlashMessageLocation.Top)
                {
                    message.Top = top;
                    top = message.Bottom;
                }
                else
                {
                    message.Bottom = bottom;
                    bottom = message.Top;
                }
            }
        }
    }
}
