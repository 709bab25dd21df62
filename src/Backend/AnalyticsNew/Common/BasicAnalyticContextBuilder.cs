/*
 * A context builder that writes resolved function parameters into the context at Build and returns
 * its clone, and adds setters for date parameters and for the events a context applies to.
 */
using System;
using System.Globalization;
using Sydenor.Backend.AnalyticsNew.Model;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    public class BasicAnalyticContextBuilder : BaseAnalyticItemBuilder<AnalyticContext>, IAnalyticContextBuilder
    {
        /// <summary>
        /// HH is 24-hour time, and zzz appends the offset in the form +02:00.
        /// </summary>
        private const string DefaultDateTimeFormat = "yyyy-MM-ddTHH:mm:sszzz";

        public BasicAnalyticContextBuilder(AnalyticContext analyticItem) : base(analyticItem) { }

        public override AnalyticContext Build()
        {
            // Resolved function values are written into the live item and stay there after Build;
            // callers get AnalyticItem.Clone() rather than the builder's own instance.
            if (!HasFuncData) return AnalyticItem.Clone();
            {
                foreach (var item in GetFuncData())
                {
                    AnalyticItem.Parameters[item.Key]=item.Value;
                }  
            }
            return AnalyticItem.Clone();
        }

        public IAnalyticContextBuilder WithParameterValue(string paramName, DateTime dt)
        {
            // For a DateTime value, zzz prints the local machine's offset whatever the Kind of dt
            // is.
            AnalyticItem.Parameters[paramName] = dt.ToString(DefaultDateTimeFormat, CultureInfo.InvariantCulture);
            return this;
        }

        public IAnalyticContextBuilder WithApplyFor(string eventName)
        {
            AnalyticItem.ApplyForEvents.Add(eventName);
            return this;
        }
    }
}
