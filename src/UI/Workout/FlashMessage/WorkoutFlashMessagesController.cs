/*
 * Stacks flash messages in a container sized to this component's rect width, placing each new one
 * below the previous one and animating the container into place. Hiding fades a message out and
 * marks it inactive, then animates the earlier messages to new positions. SetPositionAndLayout
 * then destroys inactive messages, resizes the container and restacks the rest from the top.
 */
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI.Controller;
using PeldaRia.UI.FlashMessage;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.FlashMessage
{
	public class WorkoutFlashMessagesController : MonoBehaviourWithLog
	{
		private const int BottomOffset = 24;
		private const int Spacing = 16;
		private readonly List<WorkoutFlashMessage> displayedMessages = new List<WorkoutFlashMessage>();
		private UIRect messagesRect;

		void Awake()
		{
			messagesRect = UIRect.Create<UIRect>(transform);
		}

		public void ShowFlashMessage(WorkoutFlashMessage message)
		{
			message.TrimSize();
			message.Parent = messagesRect.transform;
			// The first message goes at top 0, and each later one goes Spacing below the last.
			message.Top = displayedMessages.Count > 0 ? displayedMessages.Last().Bottom + Spacing : 0;
			displayedMessages.Add(message);
			messagesRect.Size = new Vector2(GetComponent<RectTransform>().rect.width, GetHeight());
			message.CenterX = messagesRect.CenterX;
			ShowAnimation();
		}

		public void HideAllMessagesWithoutDelay()
		{
			foreach (var message in displayedMessages)
			{
				if (message.gameObject != null)
				{
					Destroy(message.gameObject);
				}
			}
			displayedMessages.Clear();
		}

		public void HideFlashMessage(WorkoutFlashMessage message)
		{
			message.SetAlphaAnimated(0, 0.3f, () =>
			{
				message.Active = false;
				// The index is read while the faded message is still listed; SetPositionAndLayout
				// removes inactive messages afterwards.
				AnimateMessages(displayedMessages.IndexOf(message));
			});
		}

		/// <summary>
		/// Only messages before the hidden one move. Hiding the first message goes straight to
		/// layout, and otherwise the layout runs once per moved message as each animation ends.
		/// </summary>
		void AnimateMessages(int startIndex)
		{
			if (startIndex - 1 < 0)
			{
				SetPositionAndLayout();
				return;
			}
			for (var i = startIndex - 1; i >= 0; i--)
			{
				var msg = displayedMessages[i];
				msg.SetPositionAnimated(new Vector2(messagesRect.Width/2 - msg.Width/2, messagesRect.Height - msg.Height - GetMessageTargetPositionY(i)), 0.3f, () =>
				{
					SetPositionAndLayout();
				});
			}
		}

		/// <summary>
		/// Offset from the container bottom is 24 plus height plus 16 for each active message after
		/// the index. Two active 72-high messages after it give 24+88+88=200.
		/// </summary>
		float GetMessageTargetPositionY(int messageIndex)
		{
			float pos = BottomOffset;
			for (var i = displayedMessages.Count - 1; i > messageIndex; i--)
			{
				if (displayedMessages[i].Active)
					pos += displayedMessages[i].Height + Spacing;
			}
			return pos;
		}

		public void SetPositionAndLayout()
		{
			RemoveInactiveMessages();
			messagesRect.Size = new Vector2(GetComponent<RectTransform>().rect.width, GetHeight());
			messagesRect.Left = 0f;
			messagesRect.Bottom = GetComponent<RectTransform>().rect.height;
			LayoutMessages();
		}

		void RemoveInactiveMessages()
		{
			displayedMessages.Where(m => !m.Active).ToList().ForEach(m =>
			{
				displayedMessages.Remove(m);
				Destroy(m.gameObject);
			});
		}

		void LayoutMessages()
		{
			if (displayedMessages.Count == 0) return;
			var top = 0f;
			for (int i = 0; i < displayedMessages.Count; i++)
			{
				displayedMessages[i].CenterX = messagesRect.CenterX;
				displayedMessages[i].Top = top;
				top = displayedMessages[i].Bottom + Spacing;
			}
		}

		void ShowAnimation()
		{
			messagesRect.SetPositionAnimated(new Vector2(messagesRect.Position.x, -(GetHeight() - GetComponent<RectTransform>().rect.height)), 0.3f, null);
		}

		/// <summary>
		/// Heights count only active messages, but gaps count every listed message. Three active
		/// 72-high messages give 216+32+24=272, and an empty list gives 0.
		/// </summary>
		float GetHeight()
		{
			if (displayedMessages.Count == 0) return 0;
			return 
				0 +
				displayedMessages.Where(m => m.Active).Sum(m => m.Height) +
				Spacing * (displayedMessages.Count - 1) +
				BottomOffset;
		}
	}
}
