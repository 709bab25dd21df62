/*
 * Builds display events for a view whose UIView sits on the same GameObject, tagging each with its
 * outermost parent screen.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using Sydenor.UI.RemoteAnalytics.Model;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.RemoteAnalytics
{
	public class AnalyticsComponentView : AnalyticsComponentBase
	{
		/// <inheritdoc />
		protected override void Awake()
		{
			base.Awake();

			var ownView = GetComponent<UIView>();

			if (ownView == null)
			{
				throw new NullReferenceException($"button not found {gameObject.name} {GetType()}");
			}
		}

		[NotNull]
		public IElementDisplayAnalyticEvent GetElementDisplayEvent(string uid)
		{
			var eventCollector = GetElementDisplayAnalyticCollector(AnalyticPrefixView + uid);
			// GetComponentsInParent lists this object first and the root last, so LastOrDefault
			// picks the outermost UIScreen; with none, the parent screen name is null.
			var parentScreenCollector = uiRect.GetComponentsInParent<UIScreen>()
				?.LastOrDefault()
				?.GetType().GetSharedName();
			
			return eventCollector.WithElementType(AnalyticsComponentType.View).WithElementName(uid)
				.WithParentScreen(parentScreenCollector);
		}
	}
}
