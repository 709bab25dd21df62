/*
 * Sends a CTA interaction event when its button is clicked with the left mouse button or
 * submitted, using the collector that the base class's Init sets up; before Init nothing is sent.
 */
using System;
using NLog;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.RemoteAnalytics.Model;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.RemoteAnalytics
{
	public class AnalyticsComponentButton : AnalyticsInteractionComponentBase, IPointerClickHandler, ISubmitHandler
	{
		private Button button;
		private UIButton uiButton;

		private bool wasActive;
		private bool wasInteractable;

		protected override void Awake()
		{
			base.Awake();

			uiButton = GetComponent<UIButton>();
			button = uiButton.ButtonComponent;

			if (button == null)
			{
				throw new System.NullReferenceException($"button not found {gameObject.name} {GetType()}");
			}

		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (button == null || eventData.button != PointerEventData.InputButton.Left) return;
			Press();
		}

		public void OnSubmit(BaseEventData eventData)
		{
			if (button == null) return;
			Press();
		}

		/// <summary>
		/// Caches last frame's state so a press still counts if the button was active and
		/// interactable either in the previous frame or now.
		/// </summary>
		private void Update()
		{
			wasActive = button != null && button.IsActive();
			wasInteractable = button != null && button.IsInteractable();
		}

		private void Press()
		{
			if (
				!wasActive && !button.IsActive() ||
				!wasInteractable && !button.IsInteractable() ||
				button == null) return;

			var eventCollector = InteractionEventDataCollector;
			if (eventCollector == null) return;
			eventCollector.SendAsync().AsyncCall();
		}
	}
}
