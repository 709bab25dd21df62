/*
 * Requests one workout's detail by id and asks for the cadence, speed, power and distance
 * timeseries. The JSON object in the reply is passed to the activity factory, which decodes the
 * compressed timeseries.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;

namespace Sydenor.Backend.Route.VirtualPartner
{
    public class ApiOperationGetVirtualPartnerActivity : ApiOperation<VirtualPartnerActivityData>
    {
        private readonly int id;

        public ApiOperationGetVirtualPartnerActivity(int id) : base(null, null)
        {
            this.id = id;
        }

        protected override string Uri => "/workout/detail";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["v"] = "2";
            // The same id is returned in the result as Id, read from the reply's "workoutid".
            p["workoutid"] = id.ToString();
            // The server takes attribute ids as the enum's integer values, so reordering or
            // renumbering SydenorAttribute changes the request.
            var timeseriesIds = new List<SydenorAttribute>
            {
                SydenorAttribute.Cadence,
                SydenorAttribute.Speed,
                SydenorAttribute.Power,
                SydenorAttribute.Distance
            }.Select(a => (int)a);
            p["timeseriesids"] = JsonConvertor.FormatArray(timeseriesIds);
        }

        /// <summary>
        /// Decoding failures from the factory surface here as ArgumentException naming the workout
        /// id.
        /// </summary>
        protected override VirtualPartnerActivityData ParseResultObject(IDictionary<string, object> json)
        {
            return VirtualPartnerActivityDataFactory.ParseVirtualPartnerActivity(json);
        }
    }
}
