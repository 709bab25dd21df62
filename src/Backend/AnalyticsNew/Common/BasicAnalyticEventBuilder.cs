/*
 * An event builder whose Build writes resolved function parameters into the live event, where they
 * remain, and returns the event's Clone. With no function parameters it clones the event directly.
 */
using Sydenor.Backend.AnalyticsNew.Model;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    public class BasicAnalyticEventBuilder : BaseAnalyticItemBuilder<AnalyticEvent>, IAnalyticEventBuilder
    {
        public BasicAnalyticEventBuilder(AnalyticEvent analyticEvent) : base(analyticEvent){}

        public override AnalyticEvent Build()
        {
            if (!HasFuncData) return AnalyticItem.Clone();
            
            foreach (var item in GetFuncData())
            {
                AnalyticItem.Parameters[item.Key] = item.Value;
            }
            
            return AnalyticItem.Clone();
        }
    }
}
