using System;
using System.Collections.Concurrent;
using System.Threading;
using NLog;
using NLog.Targets;
using UnityEngine;

namespace PeldaRia.Logging
{
    /// <summary>
    /// NLog target that writes to Unity's console from a background thread, so logging never
    /// waits on the console: events are rendered where they are logged and queued, and one worker
    /// thread passes them on in order (Warn as a warning, Error and Fatal as errors).
    /// </summary>
    [Target("BackgroundUnityConsole")]
    public class BackgroundUnityConsoleTarget : TargetWithLayout
    {
        private BlockingCollection<QueuedMessage> queue = new BlockingCollection<QueuedMessage>();
        private Thread worker;

        /// <summary>
        /// While set, events are dropped (another target has taken over the console output).
        /// </summary>
        public bool Disabled { get; set; }

        public BackgroundUnityConsoleTarget()
        {
            Layout = "${longdate} ${level:uppercase=true} ${logger} - ${message}${onexception:${newline}${exception:format=tostring}}";
        }

        protected override void InitializeTarget()
        {
            base.InitializeTarget();
            if (worker == null)
            {
                if (queue.IsAddingCompleted)
                {
                    queue = new BlockingCollection<QueuedMessage>();
                }

                var messages = queue;
                worker = new Thread(() => Run(messages)) { IsBackground = true, Name = "UnityConsoleLog" };
                worker.Start();
            }
        }

        /// <summary>
        /// Lets the worker pass on what is queued (waiting up to a few seconds), then stops it.
        /// </summary>
        protected override void CloseTarget()
        {
            queue.CompleteAdding();
            worker?.Join(TimeSpan.FromSeconds(5));
            worker = null;
            base.CloseTarget();
        }

        protected override void Write(LogEventInfo logEvent)
        {
            if (Disabled || queue.IsAddingCompleted)
            {
                return;
            }

            queue.Add(new QueuedMessage(logEvent.Level, Layout.Render(logEvent)));
        }

        private static void Run(BlockingCollection<QueuedMessage> messages)
        {
            foreach (var item in messages.GetConsumingEnumerable())
            {
                try
                {
                    if (item.Level >= LogLevel.Error)
                    {
                        Debug.LogError(item.Message);
                    }
                    else if (item.Level == LogLevel.Warn)
                    {
                        Debug.LogWarning(item.Message);
                    }
                    else
                    {
                        Debug.Log(item.Message);
                    }
                }
                catch (Exception)
                {
                    // The console going away must not stop the worker.
                }
            }
        }

        private struct QueuedMessage
        {
            public readonly LogLevel Level;
            public readonly string Message;

            public QueuedMessage(LogLevel level, string message)
            {
                Level = level;
                Message = message;
            }
        }
    }
}
