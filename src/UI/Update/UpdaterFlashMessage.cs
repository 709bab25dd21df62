/*
 * Flash message announcing an available update, with an Update button placed left of the close
 * button. Set writes the message with the version in parentheses and replaces the button's click
 * handler. Clicking the button also hides the message.
 */
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Update
{
	public class UpdaterFlashMessage : UIFlashMessage
	{
		private const float ButtonSpace = 10f;

		/// <summary>
		/// The last handler is kept so the next Set can remove it; the Hide listener added in
		/// Initialize stays.
		/// </summary>
		private UnityAction updateButtonAction;

		public UIButton ActionButton { get; private set; }

		protected override void Initialize()
		{
			base.Initialize();

			HideButton.Text = I18n.General.Get("closeButton");

			ActionButton = UIRect.Create<UIButton>(transform, "ActionButton");
			ActionButton.Label.Text = I18n.General.Get("updateButton");
			ActionButton.SetPreferredWidth();
			ActionButton.Height = HideButton.Height;
			ActionButton.OnClick.AddListener(Hide);
			ActionButton.AddComponent<Common.MouseOverPointer>();
		}

		public void Set(UnityAction action, string version)
		{
			Text = I18n.General.Get("updateAvailableMessage") + " (" + version + ")";
			if (updateButtonAction != null)
			{
				ActionButton.OnClick.RemoveListener(updateButtonAction);
			}
			ActionButton.OnClick.AddListener(action);
			updateButtonAction = action;
		}

		protected override float GetMessageLabelPrefferedWidth()
		{
			var value = base.GetMessageLabelPrefferedWidth();
			if (ActionButton.Active)
			{
				// While the button is visible, the message width loses the button's width plus 10
				// px of spacing, and the Max keeps the result from going below zero.
				value -= (ActionButton.Width + ButtonSpace);
			}
			return Mathf.Max(0f, value);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			// The button sits 10 px left of the hide button and is centered on the same vertical
			// line.
			ActionButton.Right = HideButton.Left - ButtonSpace;
			ActionButton.CenterY = HideButton.CenterY;
		}
	}
}
