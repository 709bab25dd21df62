/*
 * Sends an interaction event for each item selected in the UIListView on the same GameObject. The
 * three-argument Init stores the interaction id and a callback that maps a section and row to a
 * content id. Awake subscribes to the list's selection event and OnDestroy unsubscribes.
 */
using System;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.RemoteAnalytics.Model;
using PeldaRia.Logging;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.RemoteAnalytics
{
	public class AnalyticsInteractionComponentList : AnalyticsInteractionComponentBase
	{
		private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
		private UIListView listView;
		private Func<int, int, string> getSelectedItemContentIdFnc;
		private string commonInteractionId;

		[NotNull]
		public IInteractionAnalyticEvent Init(string interactionId, string uiId, Func<int, int, string> getSelectedContentIdFnc)
		{
			getSelectedItemContentIdFnc = getSelectedContentIdFnc ??
			                              throw new ArgumentNullException(nameof(getSelectedContentIdFnc));

			commonInteractionId = interactionId;
			return base.Init(interactionId, uiId);
		}

		/// <inheritdoc />
		[NotNull]
		public override IInteractionAnalyticEvent Init(string interactionId, string uiId)
		{
			// The two-argument Init works only after the callback is stored, so it fails on a
			// first call; the three-argument overload stores the callback and then calls base.Init
			// directly, bypassing this override.
			if (getSelectedItemContentIdFnc == null)
			{
				throw new ArgumentException(
					$"Fnc: {nameof(getSelectedItemContentIdFnc)} is null. Please use: {nameof(AnalyticsInteractionComponentList)}.Init(interactionId, uiId, getSelectedContentIdFnc) method");
			}

			return base.Init(interactionId, uiId);
		}

		[NotNull]
		public IInteractionAnalyticEvent Init(AnalyticsComponentButtonId analyticsId,
			Func<int, int, string> getSelectedContentIdFnc)
		{
			if (analyticsId == null)
			{
				throw new ArgumentNullException(nameof(analyticsId));
			}

			return Init(analyticsId.InteractionId, analyticsId.UiId, getSelectedContentIdFnc);
		}

		/// <inheritdoc />
		protected override void Awake()
		{
			base.Awake();

			listView = GetComponent<UIListView>();

			if (listView == null)
			{
				throw new NullReferenceException(
					$"ListView not found {gameObject.name} {typeof(AnalyticsInteractionComponentList)}");
			}

			listView.OnItemSelected.AddListener(ItemSelected);
		}

		private void ItemSelected(int section, int row)
		{
			// Any failure, including a selection before Init has set the collector, is logged as a
			// warning instead of being thrown into the list's event.
			try
			{
				// The section and row are appended to the id, e.g. id "ride" with row 3 of section
				// 0 becomes App_CTA_ride[0,3].
				InteractionEventDataCollector.WithInteractionId($"{AnalyticPrefixCta}{commonInteractionId}[{section},{row}]");
				InteractionEventDataCollector.WithContent(getSelectedItemContentIdFnc(section, row));

				InteractionEventDataCollector.SendAsync().AsyncCall();
			}
			catch (Exception e)
			{
				Log.Warn(e, $"Cannot creates and sends interaction analytics event, cause: {e.Message}");
			}
		}

		private void OnDestroy()
		{
			if (listView == null)
			{
				return;
			}

			listView.OnItemSelected.RemoveListener(ItemSelected);
		}
	}
}
