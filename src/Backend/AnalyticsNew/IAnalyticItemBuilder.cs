/*
 * Declares a fluent builder that collects named parameters of several value types into an analytic
 * item of type T. Each With method returns the builder so calls can chain, and the query members
 * report the parameter count and which names are present. Build produces T, and Clear resets the
 * builder.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.AnalyticsNew.Model;

namespace Sydenor.Backend.AnalyticsNew
{
    /// <summary>
    /// The out modifier makes the builder covariant, so a builder of a derived item can be used
    /// where a builder of its base item is expected.
    /// </summary>
    public interface IAnalyticItemBuilder<out T>
        where T : class, IAnalyticItem
    {
        IAnalyticItemBuilder<T> WithParameterValue(string pName, string value);
        /// <summary>
        /// The numeric and bool overloads take nullable values, so a null can be passed for these
        /// types.
        /// </summary>
        IAnalyticItemBuilder<T> WithParameterValue(string pName, double? value);
        IAnalyticItemBuilder<T> WithParameterValue(string pName, int? value);
        IAnalyticItemBuilder<T> WithParameterValue(string pName, bool? value);
        IAnalyticItemBuilder<T> WithParameterValue<TValue>(string pName, IEnumerable<TValue> value);

        /// <summary>
        /// WithEmptyParameter and WithNullParameter are separate calls, which keeps an empty value
        /// distinct from a null one.
        /// </summary>
        IAnalyticItemBuilder<T> WithEmptyParameter(string pName);

        IAnalyticItemBuilder<T> WithNullParameter(string pName);

        /// <summary>
        /// This takes a Func returning object instead of a value.
        /// </summary>
        IAnalyticItemBuilder<T> WithFuncParameter(string pName, Func<object> fnc);

        IAnalyticItemBuilder<T> WithVersion(string version);

        int ParamsCount { get; }

        bool HasCustomParams { get; }

        bool ContainParams(params string[] paramNames);

        bool ContainsAndHasValue(string paramName);

        T Build();
        void Clear();
    }
}
