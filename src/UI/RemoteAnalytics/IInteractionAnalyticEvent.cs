/*
 * Fluent builder for an interaction analytics event: each With call returns the interface so calls
 * chain, ending in SendAsync, which returns a Task.
 */
using Sydenor.UI.RemoteAnalytics.Model;
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Sydenor.UI.RemoteAnalytics
{
    public interface IInteractionAnalyticEvent
    {
        IInteractionAnalyticEvent WithUid(string uid);
        IInteractionAnalyticEvent WithCallerClass(string callerClass);
        IInteractionAnalyticEvent WithCallerBaseClass(string callerBaseClass);
        IInteractionAnalyticEvent WithCaller(string caller);
        IInteractionAnalyticEvent WithElementName(string name);
        IInteractionAnalyticEvent WithInteractionId(string interactionId);
        /// <summary>
        /// Takes an interactive id with a button name; the next overload takes the id alone.
        /// </summary>
        IInteractionAnalyticEvent WithButton(string interactiveId, string buttonName);
        IInteractionAnalyticEvent WithButton(string interactiveId);
        IInteractionAnalyticEvent WithDisplayedViewName(string displayViewName);
        /// <summary>
        /// Takes a Func&lt;object&gt;, so the value comes from a delegate rather than a fixed
        /// string.
        /// </summary>
        IInteractionAnalyticEvent WithDisplayViewNameFnc(Func<object> displayViewNameFnc);
        IInteractionAnalyticEvent WithDisplayedContentId(string displayedContentId);
        IInteractionAnalyticEvent WithDisplayedContentIdFnc(Func<object> displayedContentIdFnc);
        IInteractionAnalyticEvent WithCurrentPageFnc(Func<object> currentPageFnc);
        /// <summary>
        /// Two WithContent overloads: one takes a delegate, the next a content id string.
        /// </summary>
        IInteractionAnalyticEvent WithContent(Func<object> currentContentFnc);
        IInteractionAnalyticEvent WithContent(string contentId);
        Task SendAsync();
    }
}
