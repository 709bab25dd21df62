/*
 * Styles the library dialog for workout screens with fixed insets, spacing, maximum width, a
 * surface background, a rounded border and at most two actions. Title labels, message labels and
 * buttons are restyled as the base creates them. LayoutChildren stacks the title and then the
 * message from the top-left inset, and pins Cancel buttons bottom-left and the other buttons
 * bottom-right. UpdateNavigation rebuilds controller navigation as a left-right chain over the
 * buttons, with the last one as the default. Escape is blocked by default, and OnEscape does
 * nothing unless overridden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI.Dialogs;
using PeldaRia.UI.Events;
using PeldaRia.UI;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Workout.Dialogs
{
	public class BaseDialog : UIDialog, IEscapeHandler
	{
		private const int DefaultSpacing = 32;
		private const float DefaultMaxWidth = 429F;
		private const int DefaultBorderWidth = 1;
		private static readonly Insets DefaultInsets = new Insets(32, 36, 32, 32);

		public virtual bool BlockEscape => true;
		public List<UIButton> Buttons => buttons;

		protected override void Initialize()
		{
			base.Initialize();
			this.Insets = DefaultInsets;
			this.Spacing = DefaultSpacing;
			this.MaxWidth = DefaultMaxWidth;
			this.BackgroundColor = Colors.Workouts.Surface;
			this.SetCornerRadius(16);
			this.BorderColor = Colors.Workouts.White16;
			this.BorderWidth = DefaultBorderWidth;
		}

		public override void AddAction(DialogAction action)
		{
			// The check runs before adding, so a third call throws ArgumentOutOfRangeException and
			// the dialog keeps its first two actions; layout has only the bottom-left and
			// bottom-right slots.
			if (actions.Count >= 2)
				throw new ArgumentOutOfRangeException("Maximum amount of actions is limited to 2 for now");
			base.AddAction(action);
		}

		protected override UILabel CreateTitleLabel()
		{
			var label = base.CreateTitleLabel();
			LabelFactory.Workouts.SetDialogTitleStyle(label);
			return label;
		}

		protected override UILabel CreateMessageLabel()
		{
			var label = base.CreateMessageLabel();
			LabelFactory.Workouts.SetDialogMessageStyle(label);
			return label;
		}

		protected override UIButton CreateButton(DialogAction action)
		{
			var button = base.CreateButton(action);
			SetButtonStyle(button, action.Style);
			return button;
		}

		/// <summary>
		/// Public and static so any button can get the dialog look. Cancel gets a 1-unit light
		/// border and light text on the surface color, Default gets black on malachite, and
		/// Destructive gets white on imperial red. Any other style throws NotImplementedException
		/// from the color lookups. Preferred width is recomputed last so it fits the styled label.
		/// </summary>
		public static void SetButtonStyle(UIButton button, DialogActionStyle actionStyle)
		{
			ButtonFactory.Workouts.SetStyle(
				button, ButtonFactory.Workouts.ButtonStyle.Plain, ButtonSize.Small, IconPosition.Left);
			if (actionStyle == DialogActionStyle.Cancel)
			{
				button.BorderWidth = DefaultBorderWidth;
				button.BorderColor = Colors.Workouts.Light;
			}
			button.BackgroundColor = GetButtonBackgroundColor(actionStyle);
			var foregroundColor = GetButtonForegroundColor(actionStyle);
			button.Label.Color = foregroundColor;
			button.Image.Color = foregroundColor;
			button.SetPreferredWidth();
		}

		static Color GetButtonForegroundColor(DialogActionStyle actionStyle)
		{
			switch (actionStyle)
			{
				case DialogActionStyle.Default:
					return Colors.Workouts.Black;
				case DialogActionStyle.Cancel:
					return Colors.Workouts.Light;
				case DialogActionStyle.Destructive:
					return Colors.Workouts.White;
				default:
					throw new NotImplementedException();
			}
		}

		static Color GetButtonBackgroundColor(DialogActionStyle actionStyle)
		{
			switch (actionStyle)
			{
				case DialogActionStyle.Default:
					return Colors.Workouts.Malachite;
				case DialogActionStyle.Cancel:
					return Colors.Workouts.Surface;
				case DialogActionStyle.Destructive:
					return Colors.Workouts.ImperialRed;
				default:
					throw new NotImplementedException();
			}
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			if (titleLabel != null)
			{
				titleLabel.Position = new Vector2(Insets.left, Insets.top);
			}

			if (messageLabel != null)
			{
				messageLabel.Left = Insets.left;
				// With no title, the message starts at the top inset; otherwise it starts Spacing
				// (32) below the title.
				messageLabel.Top = titleLabel == null ? Insets.top : titleLabel.Bottom + Spacing;
			}
			
			// buttons[i] is taken as the button for actions[i], so buttons must be in the same
			// order as the actions.
			for (var i = 0; i < actions.Count; i++)
			{
				var action = actions[i];
				if (action.Style == DialogActionStyle.Cancel)
					buttons[i].Layout(0f, 1f, 0f, 1f, Insets.left, 0, 0, Insets.bottom);
				else
					buttons[i].Layout(1f, 1f, 1f, 1f, 0, 0, Insets.right, Insets.bottom);
			}
		}

		public virtual void OnEscape()
		{
		}

		public virtual void UpdateNavigation(UINavigation navigation)
		{
			// With no buttons, the existing navigation is left untouched rather than cleared.
			if (buttons == null || buttons.Count == 0)
				return;
			navigation.Deselect();
			navigation.Clear();

			// Each button becomes a navigation node in list order.
			var nodes = buttons
				.Select(button => navigation.Add(button.ButtonComponent, null, true))
				.ToList();

			if (nodes.Count > 1)
			{
				// Create buttons chain (similiar layout to iOS/Android dialog button layout)
				for (var i = 1; i < nodes.Count - 1; i++)
				{
					nodes[i]
						.Left(nodes[i - 1])
						.Right(nodes[i + 1]);
				}

				// The loop links interior nodes both ways, and these lines link the two ends
				// inward. With A,B,C the loop sets B to left A and right C, then A gets right B
				// and C gets left B. With two buttons the loop is skipped, leaving A right B and B
				// left A.
				nodes.First().Right(nodes[1]);
				nodes.Last().Left(nodes[nodes.Count - 2]);
			}

			// The last button, the last action added, is selected by default.
			navigation.Default = nodes.Last();
			navigation.UpdateTopology();
		}
	}
}
