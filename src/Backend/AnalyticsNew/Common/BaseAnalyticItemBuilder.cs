/*
 * A shared fluent builder for analytic events and contexts. The plain setters write straight into
 * the wrapped item's Parameters. Function parameters are kept aside and are evaluated only when a
 * subclass's Build calls GetFuncData. The key names present at construction are remembered as the
 * initial set, which HasCustomParams compares against and Clear passes to the item. Every With
 * method changes the same item and returns this, so calls can be chained, and setting a plain name
 * again overwrites its value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.AnalyticsNew.Model;
using PeldaRia.Logging;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    public abstract class BaseAnalyticItemBuilder<T> : IAnalyticItemBuilder<T> where T : class, IAnalyticItem
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        protected T AnalyticItem { get; }

        /// <summary>
        /// Holds key names only, not values, so later overwrites of these keys are not tracked.
        /// </summary>
        private List<string> InitParams { get; }

        /// <summary>
        /// Resolved at Build time. A duplicate name throws from Dictionary.Add, whereas plain
        /// parameters are overwritten.
        /// </summary>
        private Dictionary<string, Func<object>> FuncParams { get; }

        protected BaseAnalyticItemBuilder(T analyticItem)
        {
            AnalyticItem = analyticItem;
            InitParams = analyticItem.Parameters.Keys.ToList();
            FuncParams = new Dictionary<string, Func<object>>();
        }

        public IAnalyticItemBuilder<T> WithParameterValue(string pName, string value)
        {
            return WithParameterValueInternal(pName,value);
        }

        public IAnalyticItemBuilder<T> WithParameterValue(string pName, double? value)
        {
            return WithParameterValueInternal(pName,value);
        }

        public IAnalyticItemBuilder<T> WithParameterValue(string pName, int? value)
        {
            return WithParameterValueInternal(pName,value);
        }

        public IAnalyticItemBuilder<T> WithParameterValue(string pName, bool? value)
        {
            return WithParameterValueInternal(pName,value);
        }

        public IAnalyticItemBuilder<T> WithParameterValue<TValue>(string pName, IEnumerable<TValue> value)
        {
            return WithParameterValueInternal(pName,value);
        }

        /// <summary>
        /// Stores an empty string, so ContainsAndHasValue reports the key as having a value, unlike
        /// WithNullParameter.
        /// </summary>
        public IAnalyticItemBuilder<T> WithEmptyParameter(string pName)
        {
            return WithParameterValue(pName, string.Empty);
        }

        public IAnalyticItemBuilder<T> WithNullParameter(string pName)
        {
            AnalyticItem.Parameters[pName] = null;
            return this;
        }

        public IAnalyticItemBuilder<T> WithFuncParameter(string pName, Func<object> fnc)
        {
            // Throws ArgumentException if this name was already added as a function parameter
            // since the last Clear.
            FuncParams.Add(pName, fnc);
            return this;
        }

        public IAnalyticItemBuilder<T> WithVersion(string version)
        {
            AnalyticItem.Version = version;
            return this;
        }

        public abstract T Build();

        /// <summary>
        /// A name set both as a plain and as a function parameter is counted twice. Example: two
        /// initial keys plus one plain and one function parameter give 4, and HasCustomParams is
        /// true because 4 &gt; 2.
        /// </summary>
        public int ParamsCount => AnalyticItem.Parameters.Count + FuncParams.Count;

        public bool HasCustomParams => ParamsCount > InitParams.Count;
        public bool ContainParams(params string[] paramNames)
        {
            return AnalyticItem.Parameters.Any(i => paramNames.Contains(i.Key))
                   || FuncParams.Any(p => paramNames.Contains(p.Key));
        }

        public bool ContainsAndHasValue(string paramName)
        {
            // For a function parameter, only the delegate is checked for null, not its result, so
            // a function that returns null still counts as having a value.
            return AnalyticItem.Parameters.Any(i => i.Key.Equals(paramName) && i.Value != null)
                   || FuncParams.Any(p => p.Key.Equals(paramName) && p.Value != null);
        }

        public void Clear()
        {
            AnalyticItem.Clear(InitParams);
            FuncParams.Clear();
        }

        protected bool HasFuncData => FuncParams.Count > 0;

        protected Dictionary<string, object> GetFuncData()
        {
            var dict = new Dictionary<string,object>();
            foreach (var item in FuncParams)
            {
                // A null delegate gives a null parameter instead of throwing.
                if (item.Value == null)
                {
                    dict.Add(item.Key, null);
                    continue;
                }

                try
                {
                    dict.Add(item.Key, item.Value());
                }
                catch (Exception e)
                {
                    // When the function throws, the error is logged and its key is left out, so
                    // Build keeps whatever value that key already held in the item.
                    Log.Warn(e, $"Item with key: {item.Key} can not be resolved by fnc");
                }
            }
            return dict;
        }

        protected BaseAnalyticItemBuilder<T> WithParameterValueInternal(string pName, object value)
        {
            AnalyticItem.Parameters[pName] = value;
            return this;
        }
    }
}
