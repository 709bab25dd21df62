/*
 * A context builder whose Register builds the context and hands it to the data registration, which
 * forwards it to the snowplow context factory.
 */
using Sydenor.Backend.AnalyticsNew.Model;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    public class BasicAnalyticContextDataCollector : BasicAnalyticContextBuilder, IAnalyticContextDataCollector
    {
        private readonly IAnalyticDataRegistration analyticDataRegistration;

        public BasicAnalyticContextDataCollector(AnalyticContext analyticItem, IAnalyticDataRegistration analyticDataRegistration) 
            : base(analyticItem)
        {
            this.analyticDataRegistration = analyticDataRegistration;
        }
        public void Register()
        {
            analyticDataRegistration.RegisterContext(base.Build());
        }
    }
}
