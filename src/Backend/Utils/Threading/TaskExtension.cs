using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PeldaRia.Logging;

namespace Sydenor.Backend.Utils.Threading
{
    /// <summary>
    /// Fire-and-forget for tasks: <c>AsyncCall</c> lets a task run without awaiting it, logs its
    /// failure (a cancellation is logged only at debug level), then calls onError or onComplete.
    /// </summary>
    public static class TaskExtension
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger(typeof(TaskExtension));

        public static async void AsyncCall(this Task task, Action<Exception> onError = null, Action onComplete = null,
            [CallerMemberName] string caller = null)
        {
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                LogFailure(ex, caller);
                Run(() => onError?.Invoke(ex), caller);
                return;
            }
            Run(() => onComplete?.Invoke(), caller);
        }

        public static async void AsyncCall<T>(this Task<T> task, Action<Exception> onError, Action<T> onComplete,
            [CallerMemberName] string caller = null)
        {
            T result;
            try
            {
                result = await task;
            }
            catch (Exception ex)
            {
                LogFailure(ex, caller);
                Run(() => onError?.Invoke(ex), caller);
                return;
            }
            Run(() => onComplete?.Invoke(result), caller);
        }

        /// <summary>
        /// Lets a task whose outcome nothing depends on (e.g. sending analytics) run without
        /// awaiting it; its failure is only a warning in the log.
        /// </summary>
        public static async void SafeAsyncCall(this Task task, [CallerMemberName] string caller = null)
        {
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, $"Async call from {caller} failed");
            }
        }

        /// <summary>
        /// A callback that throws is logged; nothing awaits a fire-and-forget call to take it.
        /// </summary>
        private static void Run(Action callback, string caller)
        {
            try
            {
                callback();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Callback of async call from {caller} failed");
            }
        }

        private static void LogFailure(Exception ex, string caller)
        {
            if (ex is OperationCanceledException)
            {
                Log.Debug($"Async call from {caller} was cancelled");
                return;
            }
            Log.Error(ex, $"Async call from {caller} failed");
        }
    }
}
