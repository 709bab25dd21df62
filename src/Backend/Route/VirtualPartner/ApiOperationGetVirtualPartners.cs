/*
 * Fetches one page of a route's virtual partners, using limit and offset for paging. The filter
 * becomes query parameters: at most one of user name, watt/kg or duration, plus optional ordering.
 * The JSON array in the reply is parsed into partner records.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;

namespace Sydenor.Backend.Route.VirtualPartner
{
    public class ApiOperationGetVirtualPartners : ApiOperation<IReadOnlyList<VirtualPartnerData>>
    {
        private readonly int routeId;
        private readonly int limit;
        private readonly int offset;
        private readonly VirtualPartnerFilter filter;

        public ApiOperationGetVirtualPartners(int routeId, VirtualPartnerFilter filter, int limit, int offset) : base(null, null)
        {
            this.routeId = routeId;
            this.filter = filter;
            this.offset = offset;
            this.limit = limit;
        }

        protected override string Uri => "/route/virtualpartners";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["routeid"] = routeId.ToString();
            // User name takes precedence over watt/kg, and watt/kg over time, so only one
            // criterion is sent even if several are set.
            if (!string.IsNullOrEmpty(filter.UserName))
            {
                p["username"] = filter.UserName;
            }
            else if (filter.WattKg != null)
            {
                // The invariant culture keeps a decimal point, so 3.5 is sent as "3.5" and not as
                // "3,5" under a comma-decimal locale.
                p["wattkg"] = filter.WattKg.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (filter.Time != null)
            {
                // Duration is sent in milliseconds, so 1:30:00 becomes 5400000.
                p["duration"] = filter.Time.Value.TotalMilliseconds.ToString();
            }

            var (orderBy, orderDir) = filter.GetOrder();
            // Ordering is sent only when the filter maps OrderBy to a field name.
            if (!string.IsNullOrEmpty(orderBy))
            {
                p["orderby"] = orderBy;
                p["orderdir"] = orderDir;
            }

            p["limit"] = limit.ToString();
            p["offset"] = offset.ToString();
        }

        protected override IReadOnlyList<VirtualPartnerData> ParseResultArray(IList<object> json)
        {
            return VirtualPartnerDataFactory.ParseRouteRecords(json);
        }

        protected override IReadOnlyList<VirtualPartnerData> ParseResult(object obj)
        {
            // A null reply is passed to the array parser rather than to the base class handling.
            return obj == null ? ParseResultArray(null) : base.ParseResult(obj);
        }
    }
}
