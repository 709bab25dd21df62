/*
 * Builds a display event for the UIScreen on the same GameObject, keyed by App_VIEW_ plus the
 * screen's name and marked with the Screen element type; Awake throws if no UIScreen is present.
 */
using System;
using Sydenor.UI.RemoteAnalytics.Model;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.RemoteAnalytics
{
	public class AnalyticsComponentScreen : AnalyticsComponentBase
	{
		private UIScreen uiScreen;

		protected override void Awake()
		{
			base.Awake();
			uiScreen = GetComponent<UIScreen>();

			if (uiScreen == null)
			{
				throw new NullReferenceException($"button not found {gameObject.name} {GetType()}");
			}
		}

		public IElementDisplayAnalyticEvent GetElementDisplayAnalyticEvent()
		{
			var screenName = uiScreen.GetScreenName();

			return GetElementDisplayAnalyticCollector(AnalyticPrefixView + screenName)
				.WithElementType(AnalyticsComponentType.Screen)
				.WithElementName(screenName);
		}
	}
}
