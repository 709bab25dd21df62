/*
 * Fetches one online race by id from the online-race detail endpoint.
 * EventDataFactory.ParseOnlineRaceDetail reads the event from its "onlinerace" object and attaches
 * the racer list found beside it.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Event
{
    public class ApiOperationGetOnlineRaceDetail : ApiOperation<EventData>
    {
        private readonly int id;

        public ApiOperationGetOnlineRaceDetail(int id)
        {
            this.id = id;
        }

        protected override string Uri => "/multiplayer/onlinerace/detail";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["id"] = id.ToString();
        }

        protected override EventData ParseResultObject(IDictionary<string, object> json)
        {
            return EventDataFactory.ParseOnlineRaceDetail(json);
        }
    }
}
