/*
 * Extends the item builder for AnalyticContext with a DateTime value overload and WithApplyFor,
 * which takes an event name; both return this interface so calls can chain.
 */
using System;
using Sydenor.Backend.AnalyticsNew.Model;

namespace Sydenor.Backend.AnalyticsNew
{
    public interface IAnalyticContextBuilder : IAnalyticItemBuilder<AnalyticContext>
    {
        IAnalyticContextBuilder WithParameterValue(string paramName, DateTime dt);

        IAnalyticContextBuilder WithApplyFor(string eventName);
    }
}
