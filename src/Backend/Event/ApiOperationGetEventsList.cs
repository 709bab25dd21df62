/*
 * Requests the event list and hands the returned JSON array to EventDataFactory.ParseEvents. The
 * request parameters come from an optional ApiEventFilter.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Event
{
    public class ApiOperationGetEventsList : ApiOperation<List<EventData>>
    {
        private readonly ApiEventFilter filter;
        public ApiOperationGetEventsList(ApiEventFilter filter, ApiManager api = null) : base(api)
        {
            this.filter = filter;
        }

        protected override string Uri => "/multiplayer/event/list";

        protected override List <EventData> ParseResultArray(IList<object> json)
        {
            return EventDataFactory.ParseEvents(json);
        }

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // With no filter, no query parameters are added, not even a limit.
            if (filter == null) 
                return;
            
            foreach (var param in filter.ToParamDict())
                p.Add(param);
        }
    }
}
