/*
 * A fluent analytics event for a category selection. Each With method sets one field, such as a
 * nullable category id, ordering or AR flags, and returns the event, and SendAsync ends the chain.
 */
using System.Threading.Tasks;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Category.Analytics
{
    public interface ICategorySelectedAnalyticsEvent
    {
        ICategorySelectedAnalyticsEvent WithCategoryId(int? categoryId);
        ICategorySelectedAnalyticsEvent WithOrderBy(RouteOrderType param);
        ICategorySelectedAnalyticsEvent WithOrderType(RouteOrder type);
        ICategorySelectedAnalyticsEvent WithArFirst(bool arFirst);
        ICategorySelectedAnalyticsEvent WithArOnly(bool arOnly);
        Task SendAsync();
    }
}
