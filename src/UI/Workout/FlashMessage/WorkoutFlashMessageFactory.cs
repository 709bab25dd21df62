/*
 * Static shortcuts that create a WorkoutFlashMessage of one type, with or without an action
 * button, by forwarding to a private Create that makes the view and calls Set. Create does not
 * call Show, so the returned message appears only once Show is called on it.
 */
using System;
using PeldaRia.UI.FlashMessage;
using PeldaRia.UI;
using Sydenor.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Workout.FlashMessage
{
	public static class WorkoutFlashMessageFactory
	{
		static WorkoutFlashMessage Create(FlashMessageType messageType, string text, string buttonText = null, Action buttonClickAction = null)
		{
			var message = UIRect.Create<WorkoutFlashMessage>();
			message.Set(messageType, text, buttonText, buttonClickAction);
			return message;
		}

		public static WorkoutFlashMessage CreateInfo(string text)
		{
			return Create(FlashMessageType.Info, text);
		}

		/// <summary>
		/// Null or empty buttonText here leaves the button hidden, just like the one-argument
		/// overload.
		/// </summary>
		public static WorkoutFlashMessage CreateInfo(string text, string buttonText, Action buttonAction)
		{
			return Create(FlashMessageType.Info, text, buttonText, buttonAction);
		}
		
		public static WorkoutFlashMessage CreateWarning(string text)
		{
			return Create(FlashMessageType.Warning, text);
		}

		public static WorkoutFlashMessage CreateWarning(string text, string buttonText, Action buttonAction)
		{
			return Create(FlashMessageType.Warning, text, buttonText, buttonAction);
		}
		
		public static WorkoutFlashMessage CreateError(string text)
		{
			return Create(FlashMessageType.Error, text);
		}

		public static WorkoutFlashMessage CreateError(string text, string buttonText, Action buttonAction)
		{
			return Create(FlashMessageType.Error, text, buttonText, buttonAction);
		}
	}
}
