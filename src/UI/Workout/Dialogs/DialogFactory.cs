/*
 * Builds a BaseDialog from an optional title and message, where null skips either one, and from
 * the given actions, then sizes the dialog to its content. A third action throws from AddAction.
 */
using PeldaRia.UI.Dialogs;
using PeldaRia.UI;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Workout.Dialogs
{
	public static class DialogFactory
	{
		public static BaseDialog Create(string title, string message, params DialogAction[] actions)
		{
			var dialog = UIRect.Create<BaseDialog>();
			if (title != null)
				dialog.SetTitle(title);
			if (message != null)
				dialog.SetMessage(message);
			foreach (var action in actions)
				dialog.AddAction(action);
			dialog.SetPreferredSize();
			return dialog;
		}
	}
}
