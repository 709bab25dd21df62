/*
 * Fetches one group ride by id from the group-ride detail endpoint.
 * EventDataFactory.ParseGroupRideDetail then builds a GroupRideData from the returned object,
 * reading the event under an "event" key and the participants beside it.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Event
{
    public class ApiOperationGetGroupRideDetail : ApiOperation<GroupRideData>
    {
        private readonly int id;

        public ApiOperationGetGroupRideDetail(int id)
        {
            this.id = id;
        }

        protected override string Uri => "/multiplayer/groupride/detail";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["id"] = id.ToString();
        }

        protected override GroupRideData ParseResultObject(IDictionary<string, object> json)
        {
            return EventDataFactory.ParseGroupRideDetail(json);
        }
    }
}
