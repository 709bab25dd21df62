/*
 * Gives analytics components a once-only setup, run on Awake or an earlier Initialize call, that
 * fetches the sibling UIRect and the IoC analytics manager; subclasses then build display and
 * interaction collectors tagged with the UIRect's runtime type.
 */
using JetBrains.Annotations;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.UI.RemoteAnalytics.Basic;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.RemoteAnalytics
{
	public abstract class AnalyticsComponentBase : MonoBehaviour
	{
		protected const string AnalyticPrefixCta = "App_CTA_";
		protected const string AnalyticPrefixView = "App_VIEW_";

		private bool initialized;

		private IAnalyticEventManager analyticEventManager;

		protected UIRect uiRect;

		protected virtual void Awake()
		{
			if (!initialized)
			{
				Initialize();
			}
		}

		/// <summary>
		/// Can run before Awake, which then skips it; if no UIRect is found it throws without
		/// setting the flag, so a later call tries again.
		/// </summary>
		public void Initialize()
		{
			if (initialized)
			{
				return;
			}

			uiRect = GetComponent<UIRect>();
			analyticEventManager = Caliburn.Micro.IoC.Get<IAnalyticEventManager>();

			if (!uiRect)
			{
				throw new System.NullReferenceException($"uiRect not found {gameObject.name} {GetType()}");
			}

			initialized = true;
		}

		protected IElementDisplayAnalyticEvent GetElementDisplayAnalyticCollector(string uid)
		{
			return new BasicElementDisplayAnalyticEvent(analyticEventManager, uid, uiRect.GetType());
		}

		protected IInteractionAnalyticEvent GetInteractionAnalyticCollector(string uid)
		{
			return new BasicInteractionAnalyticEvent(analyticEventManager, uid, uiRect.GetType());
		}
	}
}
