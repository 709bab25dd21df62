/*
 * Turns analytics enums and types into the strings sent with events, derives screen names, and
 * attaches analytics components to UI elements on first request.
 */
using System;
using JetBrains.Annotations;
using Sydenor.UI.Common;
using Sydenor.UI.RemoteAnalytics.Model;
using Sydenor.UI.Video;
using PeldaRia.UI;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.RemoteAnalytics
{
	public static class UiAnalyticsExtensions
	{
		[NotNull]
		public static string ToAnalyticsValue(this AnalyticsComponentType act) {
			switch (act) {
			case AnalyticsComponentType.Screen:
				return "screen";
			case AnalyticsComponentType.View:
				return "view";
			case AnalyticsComponentType.Rect:
				return "rect";
			default:
				// Enum members without an explicit case fall back to their ToString name.
				return act.ToString();
			}
		}

		[NotNull]
		public static string ToAnalyticValue(this VideoPlayerType type) {
			switch (type) {
			case VideoPlayerType.SydenorVideoPlayer:
				return "SydenorVideoPlayer";
			case VideoPlayerType.UnityVideoPlayer:
				return "UnityVideoPlayer";
			case VideoPlayerType.AvProVideoPlayer:
				return "AvProVideoPlayer";
			default:
				return type.ToString();
			}
		}


		/// <summary>
		/// Returns the longest common prefix of the type name and its base type name. It returns
		/// the full name when there is no base type or the first characters differ. For example,
		/// VideoViewTv deriving from VideoViewBase gives VideoView.
		/// </summary>
		public static string GetSharedName([NotNull] this Type type) {
			var typeName = type.Name;

			var parentTypeName = type.BaseType?.Name;
			if (parentTypeName == null)
				return typeName;

			var commonLength = 0;
			while (commonLength < typeName.Length
			       && commonLength < parentTypeName.Length
			       && typeName[commonLength].Equals(parentTypeName[commonLength]))
				commonLength++;
			return commonLength >= 1 ? typeName.Substring(0, commonLength) : type.Name;
		}

		public static string GetScreenName(this UIScreen uiScreen) {
			if (!uiScreen)
				return string.Empty;

			var screenController = uiScreen.GetController();
			if (!screenController)
				return GetSharedName(uiScreen.GetType());

			var screenName = screenController.GetType().Name;
			// Strips a trailing Controller, so SettingsController yields Settings; a screen
			// without a controller uses the shared name of its own type instead.
			if (screenName.EndsWith("Controller"))
				screenName = screenName.Remove(screenName.Length - "Controller".Length);

			return screenName;
		}


		/// <summary>
		/// Reuses an existing component of type T; only a newly added component gets Initialize, so
		/// repeated calls return the same instance without initializing it again.
		/// </summary>
		private static T GetAnalytics<T>([NotNull] this UIRect uiT) where T : AnalyticsComponentBase
		{
			var analytics = uiT.GetComponent<T>();
			if (analytics != null)
				return analytics;

			analytics = uiT.AddComponent<T>();
			analytics.Initialize();
			return analytics;
		}


		public static AnalyticsComponentButton GetAnalytics([NotNull] this UIButton uiButton) =>
			uiButton.GetAnalytics<AnalyticsComponentButton>();

		public static AnalyticsComponentScreen GetAnalytics([NotNull] this UIScreen uiScreen) =>
			uiScreen.GetAnalytics<AnalyticsComponentScreen>();

		public static AnalyticsComponentView GetAnalytics([NotNull] this UIView uiView) =>
			uiView.GetAnalytics<AnalyticsComponentView>(); 

		public static AnalyticsInteractionComponentList GetListInteractionAnalytics([NotNull] this PeldaRia.UI.ListView.UIListView uiView) =>
			uiView.GetAnalytics<AnalyticsInteractionComponentList>();
	}
}
