/*
 * Reuses the category request for routes: it points it at the route categories path and always
 * sends suitableforcycling=1.
 */
using System.Collections.Generic;
using Sydenor.Backend.Category;

namespace Sydenor.Backend.Route
{
    public class ApiOperationGetRouteCategories : ApiOperationGetCategories
    {
        protected override string Uri => "/route/categories";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["suitableforcycling"] = "1";
        }
    }
}
