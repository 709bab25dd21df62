/*
 * Builds analytics events for UI element display, UI interactions and video player use, each
 * wrapping one collector created by an IAnalyticEventManager for a fixed event name. Fluent With*
 * methods write named parameters into that collector and return the same instance. SendAsync
 * forwards to the collector only when the required keys are present. The two UI events share
 * BaseUiAnalyticEvent, which seeds the ui_id and caller keys in its constructor, while the video
 * player collector stands alone with its own required keys.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.RemoteAnalytics.Model;
using Sydenor.UI.Video;

namespace Sydenor.UI.RemoteAnalytics.Basic
{
	/// <summary>
	/// Base for the fluent UI events; subclasses expose its protected helpers through their
	/// interfaces.
	/// </summary>
	public abstract class BaseUiAnalyticEvent
	{
		private readonly IAnalyticEventDataCollector eventDataCollector;

		protected BaseUiAnalyticEvent(IAnalyticEventManager analyticEventManager, string eventName, string uid, Type elementType) {
			// The throw covers both a null manager and a null collector returned by
			// CreateEventDataCollector, so eventDataCollector is never null after construction.
			eventDataCollector = analyticEventManager?.CreateEventDataCollector(eventName)
				?? throw new ArgumentNullException(nameof(analyticEventManager));

			// Seeds the four identifying keys, and a null elementType leaves the caller keys null.
			// For ButtonDesktop deriving from ButtonBase, caller_class is ButtonDesktop,
			// caller_base_class is ButtonBase and caller is Button, via GetSharedName.
			WithUidInternal(uid)
				.WithCallerClassInternal(elementType?.Name)
				.WithCallerBaseClassInternal(elementType?.BaseType?.Name)
				.WithCallerInternal(elementType?.GetSharedName());
		}

		protected BaseUiAnalyticEvent WithValue(string name, string value) {
			eventDataCollector.WithParameterValue(name, value);
			return this;
		}
		
		/// <summary>
		/// Hands the collector a delegate under the key instead of a fixed value; the Fnc variants
		/// in the subclasses share keys with their string counterparts.
		/// </summary>
		protected BaseUiAnalyticEvent WithFncValue(string name, Func<object> value) {
			eventDataCollector.WithFuncParameter(name, value);
			return this;
		}
		
		protected BaseUiAnalyticEvent WithVersion(string version) {
			eventDataCollector.WithVersion(version);
			return this;
		}

		/// <summary>
		/// Writes the same three caller keys that the constructor derives from its own elementType,
		/// here for the type passed in.
		/// </summary>
		protected BaseUiAnalyticEvent WithUiElement(Type elementType) {
			eventDataCollector
				.WithParameterValue("caller_class", elementType.Name)
				.WithParameterValue("caller_base_class", elementType.BaseType?.Name)
				.WithParameterValue("caller", elementType.GetSharedName());
			return this;
		}

		/// <summary>
		/// Every helper returns this, so the casts in the subclasses always succeed on the instance
		/// that called them.
		/// </summary>
		protected BaseUiAnalyticEvent WithUidInternal(string uid) => WithValue("ui_id", uid);
		protected BaseUiAnalyticEvent WithCallerClassInternal(string callerClass) => WithValue("caller_class", callerClass);
		protected BaseUiAnalyticEvent WithCallerBaseClassInternal(string callerBaseClass) => WithValue("caller_base_class", callerBaseClass);
		protected BaseUiAnalyticEvent WithCallerInternal(string caller) => WithValue("caller", caller);
		protected BaseUiAnalyticEvent WithElementNameInternal(string name) => WithValue("element_name", name);

		/// <summary>
		/// The enum is stored in its text form from ToAnalyticsValue, so Screen becomes screen.
		/// </summary>
		protected BaseUiAnalyticEvent WithElementTypeInternal(AnalyticsComponentType ct) => WithValue("element_type", ct.ToAnalyticsValue());
		protected BaseUiAnalyticEvent WithParentScreenInternal(string parentScreen) => WithValue("parent_screen", parentScreen);

		/// <summary>
		/// Sends nothing, and raises no error, unless the collector reports custom parameters and
		/// has values for both ui_id and caller_class.
		/// </summary>
		public async Task SendAsync() {
			if (eventDataCollector.HasCustomParams 
				&& eventDataCollector.ContainsAndHasValue("ui_id")
				&& eventDataCollector.ContainsAndHasValue("caller_class")) {
				await eventDataCollector.SendAsync();
			}
		}
	}

	/// <summary>
	/// Display event named element_displayed_event; each interface method forwards to a base helper
	/// and casts the returned this back, so calls chain on the interface.
	/// </summary>
	[UsedImplicitly]
	public class BasicElementDisplayAnalyticEvent : BaseUiAnalyticEvent, IElementDisplayAnalyticEvent
	{
		public BasicElementDisplayAnalyticEvent(IAnalyticEventManager analyticEventManager, string uid, Type elementType)
			: base(analyticEventManager, "element_displayed_event", uid, elementType) {
			// Runs after the base constructor, so the collector exists and the identifying keys
			// are already set.
			WithVersion("1-0-2");
		}

		/// <inheritdoc />
		public IElementDisplayAnalyticEvent WithUid(string uid) => (BasicElementDisplayAnalyticEvent)WithUidInternal(uid);
		/// <inheritdoc />
		public IElementDisplayAnalyticEvent WithCallerClass(string callerClass) => (BasicElementDisplayAnalyticEvent)WithCallerClassInternal(callerClass);
		/// <inheritdoc />
		public IElementDisplayAnalyticEvent WithCallerBaseClass(string callerBaseClass) => (BasicElementDisplayAnalyticEvent)WithCallerBaseClassInternal(callerBaseClass);
		/// <inheritdoc />
		public IElementDisplayAnalyticEvent WithCaller(string caller) => (BasicElementDisplayAnalyticEvent)WithCallerInternal(caller);
		/// <inheritdoc />
		public IElementDisplayAnalyticEvent WithElementName(string name) => (BasicElementDisplayAnalyticEvent)WithElementNameInternal(name);
		/// <inheritdoc />
		public IElementDisplayAnalyticEvent WithElementType(AnalyticsComponentType ct) => (BasicElementDisplayAnalyticEvent)WithElementTypeInternal(ct);
		/// <inheritdoc />
		public IElementDisplayAnalyticEvent WithParentScreen(string parentScreen) => (BasicElementDisplayAnalyticEvent)WithValue("parent_screen", parentScreen);

	}
	
	/// <summary>
	/// Interaction event named interaction_event that adds interaction, displayed view, content and
	/// page keys.
	/// </summary>
	[UsedImplicitly]
	public class BasicInteractionAnalyticEvent : BaseUiAnalyticEvent, IInteractionAnalyticEvent
	{
		private const string DefaultButtonName = "button";

		public BasicInteractionAnalyticEvent(IAnalyticEventManager analyticEventManager, string uid, Type elementType)
			: base(analyticEventManager, "interaction_event", uid, elementType) {
			WithVersion("1-0-1");
		}
		
		/// <inheritdoc />
		public IInteractionAnalyticEvent WithUid(string uid) => (BasicInteractionAnalyticEvent)WithUidInternal(uid);
		/// <inheritdoc />
		public IInteractionAnalyticEvent WithCallerClass(string callerClass) => (BasicInteractionAnalyticEvent)WithCallerClassInternal(callerClass);
		/// <inheritdoc />
		public IInteractionAnalyticEvent WithCallerBaseClass(string callerBaseClass) => (BasicInteractionAnalyticEvent)WithCallerBaseClassInternal(callerBaseClass);
		/// <inheritdoc />
		public IInteractionAnalyticEvent WithCaller(string caller) => (BasicInteractionAnalyticEvent)WithCallerInternal(caller);
		/// <inheritdoc />
		public IInteractionAnalyticEvent WithElementName(string name) => (BasicInteractionAnalyticEvent)WithElementNameInternal(name);
		
		/// <inheritdoc />
		public IInteractionAnalyticEvent WithInteractionId(string interactionId) => (BasicInteractionAnalyticEvent)WithValue("interaction_id", interactionId);
		/// <inheritdoc />
		public IInteractionAnalyticEvent WithButton(string interactiveId, string buttonName) => WithElementName(buttonName).WithInteractionId(interactiveId);
		/// <summary>
		/// Defaults the element name to button, so WithButton(id) sets element_name to button and
		/// interaction_id to id.
		/// </summary>
		public IInteractionAnalyticEvent WithButton(string interactiveId) => WithButton(interactiveId, DefaultButtonName);

		/// <inheritdoc />
		public IInteractionAnalyticEvent WithDisplayedViewName(string displayViewName) => (BasicInteractionAnalyticEvent)WithValue("displayed_view", displayViewName);
		/// <inheritdoc />
		public IInteractionAnalyticEvent WithDisplayViewNameFnc(Func<object> displayViewNameFnc) => (BasicInteractionAnalyticEvent)WithFncValue("displayed_view", displayViewNameFnc);

		/// <inheritdoc />
		public IInteractionAnalyticEvent WithDisplayedContentId(string displayedContentId) => (BasicInteractionAnalyticEvent)WithValue("displayed_content_id", displayedContentId);
		/// <inheritdoc />
		public IInteractionAnalyticEvent WithDisplayedContentIdFnc(Func<object> displayedContentIdFnc) => (BasicInteractionAnalyticEvent)WithFncValue("displayed_content_id", displayedContentIdFnc);
		
		/// <inheritdoc />
		public IInteractionAnalyticEvent WithCurrentPageFnc(Func<object> currentPageFnc) => (BasicInteractionAnalyticEvent)WithFncValue("current_page", currentPageFnc);

		/// <inheritdoc />
		public IInteractionAnalyticEvent WithContent(Func<object> currentContentFnc) => (BasicInteractionAnalyticEvent)WithFncValue("content_id", currentContentFnc);
		/// <inheritdoc />
		public IInteractionAnalyticEvent WithContent(string contentId) => (BasicInteractionAnalyticEvent)WithValue("content_id", contentId);
	}

	/// <summary>
	/// Collects the videoplayer_used event; it does not derive from BaseUiAnalyticEvent, so no
	/// ui_id or caller keys are added.
	/// </summary>
	public class BasicVideoPlayerUsedEventDataCollector : IVideoPlayerUsedEventDataCollector
	{
		private readonly IAnalyticEventDataCollector analyticEventDataCollector;

		public BasicVideoPlayerUsedEventDataCollector(IAnalyticEventManager analyticEventManager) {
			// Throws ArgumentNullException when either the manager or the collector it creates is
			// null.
			analyticEventDataCollector = analyticEventManager?.CreateEventDataCollector("videoplayer_used")
				?? throw new ArgumentNullException(nameof(analyticEventManager));
		}

		/// <inheritdoc />
		public IVideoPlayerUsedEventDataCollector WithRoutId(int routeId) {
			analyticEventDataCollector.WithParameterValue("videoplayer_used_route_id", routeId);
			return this;
		}

		/// <inheritdoc />
		public IVideoPlayerUsedEventDataCollector WithVideoQuality(int quality) {
			analyticEventDataCollector.WithParameterValue("videoplayer_used_quality", quality);

			return this;
		}
		
		/// <inheritdoc />
		public IVideoPlayerUsedEventDataCollector WithPlayerPreferences(VideoPlayerPreference pref) {
			// Preference and player type are stored as their analytic string forms rather than as
			// enum values.
			analyticEventDataCollector.WithParameterValue("videoplayer_used_selected_option", pref.ToAnalyticValue());

			return this;
		}
		
		/// <inheritdoc />
		public IVideoPlayerUsedEventDataCollector WithVideoPlayerType(VideoPlayerType type) {
			analyticEventDataCollector.WithParameterValue("videoplayer_used_type", type.ToAnalyticValue());
			return this;
		}

		/// <inheritdoc />
		public IVideoPlayerUsedEventDataCollector WithDownloadedVideo(bool wasDownloaded) {
			analyticEventDataCollector.WithParameterValue("videoplayer_used_downloaded", wasDownloaded);
			return this;
		}

		/// <inheritdoc />
		public async Task SendAsync() {
			// Sent only when custom parameters exist and both the route id and the player type
			// were set; quality, preference and the download flag are optional.
			if (analyticEventDataCollector.HasCustomParams
				&& analyticEventDataCollector.ContainsAndHasValue("videoplayer_used_route_id")
				&& analyticEventDataCollector.ContainsAndHasValue("videoplayer_used_type")) {
				await analyticEventDataCollector.SendAsync();
			}
		}
	}
}
