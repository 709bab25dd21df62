/*
 * Fluent builder for an element display analytics event: each With call sets one field and returns
 * the interface so calls chain, and SendAsync sends the event as a Task.
 */
using Sydenor.UI.RemoteAnalytics.Model;
using System.Threading.Tasks;

namespace Sydenor.UI.RemoteAnalytics
{
    public interface IElementDisplayAnalyticEvent
    {
        IElementDisplayAnalyticEvent WithUid(string uid);
        IElementDisplayAnalyticEvent WithCallerClass(string callerClass);
        IElementDisplayAnalyticEvent WithCallerBaseClass(string callerBaseClass);
        IElementDisplayAnalyticEvent WithCaller(string caller);
        IElementDisplayAnalyticEvent WithElementName(string name);
        IElementDisplayAnalyticEvent WithElementType(AnalyticsComponentType ct);
        IElementDisplayAnalyticEvent WithParentScreen(string parentScreen);
        Task SendAsync();
    }
}
