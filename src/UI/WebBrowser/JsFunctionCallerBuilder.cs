/*
 * Builds a JavaScript call text such as name('a',1); from a function name and argument literals,
 * runs it through an IWebView, and passes the result or error to the registered callbacks. The
 * With methods only append to lists and return the same builder for chaining. CallAsync joins the
 * arguments and executes the text, then its finally block clears the text, arguments and
 * callbacks, so afterwards the builder no longer holds even the function name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using fastJSON;
using NLog;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.Logging;

namespace Sydenor.UI.WebBrowser
{
    public class JsFunctionCallerBuilder
    {
        /// <summary>
        /// JavaScript literal written for null arguments.
        /// </summary>
        private const string NullValue = "null";
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IWebView webView;
        private readonly StringBuilder sb;
        private readonly List<string> fncParams;
        private readonly List<Action<string>> successCallbacks;
        private readonly List<Action<Exception>> errorCallbacks;

        internal JsFunctionCallerBuilder(string functionName, IWebView webView)
        {
            this.webView = webView;
            fncParams = new List<string>();
            successCallbacks = new List<Action<string>>();
            errorCallbacks = new List<Action<Exception>>();
            sb = new StringBuilder(functionName);
            sb.Append("(");
        }

        public JsFunctionCallerBuilder WithParam(string paramValue)
        {
            // Strings are escaped and single-quoted, so It's becomes 'It\'s'; null becomes the
            // bare null literal.
            return WithParamInternal(paramValue == null ? NullValue : $"'{EscapeJsString(paramValue)}'");
        }

        public JsFunctionCallerBuilder WithParam(int? paramValue)
        {
            return WithParamInternal(paramValue == null ? NullValue : paramValue.ToString());
        }

        public JsFunctionCallerBuilder WithThen(Action<string> successCallback)
        {
            successCallbacks.Add(successCallback);
            return this;
        }

        public JsFunctionCallerBuilder WithError(Action<Exception> errorCallback)
        {
            errorCallbacks.Add(errorCallback);
            return this;
        }

        public JsFunctionCallerBuilder WithJson(object value)
        {
            // Inserts the JSON text unquoted, so the function receives it as a literal value.
            return WithParamInternal(JSON.ToJSON(value));
        }

        public JsFunctionCallerBuilder WithJsonAsString(object value)
        {
            // Passes the same JSON as a quoted, escaped string argument instead.
            return WithParam(JSON.ToJSON(value));
        }

        public async Task<string> CallAsync()
        {
            try
            {
                sb.Append(string.Join(",", fncParams));
                sb.Append(");");

                // The continuation runs on the caller's synchronization context when there is one,
                // so callbacks run there; otherwise it runs on the current scheduler.
                return await webView.ExecuteJavaScriptAsync(sb.ToString()).ContinueWith(task =>
                {
                    if (task.IsCanceled || task.IsFaulted)
                    {
                        CallAllErrorCallback(task.Exception);
                    }
                    else
                    {
                        CallAllSuccessCallback(task.Result);
                    }

                    return task.Result;
                }, SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Current);
            }
            catch (Exception ex)
            {
                // Failures are logged and the call yields null instead of throwing.
                Log.Warn(ex, $"Can not call JS function: [{sb}], cause: {ex.Message}");
            }
            finally
            {
                CleanUp();
            }

            return null;
        }

        public void Call()
        {
            // Fire and forget; only the callbacks see the outcome.
            CallAsync().AsyncCall();
        }

        private void CallAllErrorCallback(Exception ex)
        {
            foreach (var errorCallback in errorCallbacks)
            {
                errorCallback(ex);
            }
        }

        private void CallAllSuccessCallback(string result)
        {
            foreach (var successCallback in successCallbacks)
            {
                successCallback(result);
            }
        }

        private JsFunctionCallerBuilder WithParamInternal(string paramValue)
        {
            fncParams.Add(paramValue);
            return this;
        }

        private static string EscapeJsString(string value)
        {
            // Backslashes are doubled first so the backslashes added for quotes and line breaks
            // are not doubled again; a\b'c becomes a\\b\'c.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        private void CleanUp()
        {
            sb.Clear();
            fncParams.Clear();
            successCallbacks.Clear();
            errorCallbacks.Clear();
        }
    }
}
