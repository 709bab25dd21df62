/*
 * Spaces out riders-info messages raised through the SendRiderInfo event so that they follow a
 * minimum interval, and keeps only the newest message while it waits. Send either raises the event
 * at once or stores the message and arms the timer, and TimerCallback later flushes whatever is
 * stored. All buffer state is guarded by bufferLock. OnRiderInfoMessageSend is the one place that
 * raises the event, resets the buffer and releases callers waiting in WaitForBufferCleanUp.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MPCommon.Messages;
using System.Runtime.CompilerServices;
using MPCommon.Buffer.Args;

namespace MPCommon.Buffer{
	public class RiderInfoSendingBuffer : IDisposable{
		public event EventHandler<SendRiderInfoEventArgs> SendRiderInfo;

		private readonly TimeSpan minimumSendingInterval;
		private readonly object bufferLock;
		private readonly Timer sendTimer;
		private TaskCompletionSource<bool> bufferCompletion;
		private RidersInfoMessage lastRiderInfo;
		private bool isMessageOrdered;
		private DateTime? lastSentTime;

		public RiderInfoSendingBuffer(TimeSpan minimumSendingInterval){
			this.minimumSendingInterval = minimumSendingInterval;
			bufferLock = new object();
			sendTimer = new Timer(TimerCallback, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);

			isMessageOrdered = false;
			lastRiderInfo = null;
		}

		/// <summary>
		/// If the interval has passed, the message goes out at once; otherwise it overwrites any
		/// pending message. The ordered flag is OR-ed in, so one ordered send makes the eventual
		/// flush ordered. Null messages are ignored.
		/// </summary>
		public void Send(RidersInfoMessage ri, bool ordered=false, DateTime? sendTime=null){
			if (ri == null)
				return;

			var now = sendTime ?? UtcTimeSource.Now;

			lock (bufferLock){
				if (CanSend(now)){
					lastRiderInfo = ri;
					isMessageOrdered |= ordered;
					OnRiderInfoMessageSend(now);
				} else {
					// The timer is armed only for the first message buffered in a window; later
					// messages just replace it. Example: with a 200 ms interval and the last send
					// 150 ms ago, the timer fires in 50 ms.
					if (lastRiderInfo == null){
						var dueTime = ComputeNextInterval();
						sendTimer.Change(dueTime, minimumSendingInterval);
					}
					isMessageOrdered |= ordered;
					lastRiderInfo = ri;
				}
			}
		}

		public bool IsAnyMessageAtBuffer => lastRiderInfo != null;

		public Task WaitForBufferCleanUp(){
			lock (bufferLock){
				if (lastRiderInfo == null){
					return Task.CompletedTask;
				}
				
				// Waiters share one completion source; it is replaced only after it has completed.
				if (bufferCompletion == null || bufferCompletion.Task.IsCompleted)
					bufferCompletion = new TaskCompletionSource<bool>();
			}

			return bufferCompletion.Task;
		}

		public void Dispose(){
			sendTimer?.Dispose();
		}

		private bool CanSend(DateTime now){
			// The check is strictly greater than the interval, so a send exactly one interval
			// after the last one is still buffered.
			return !lastSentTime.HasValue || lastSentTime.Value + minimumSendingInterval < now;
		}

		private void TimerCallback(object state){
			lock (bufferLock){
				// Disarming here turns the periodic schedule set in Send into a single firing. A
				// callback that arrives after an immediate send finds the buffer empty and only
				// disarms.
				sendTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
				if (lastRiderInfo != null)
					OnRiderInfoMessageSend();
			}
		}

		private void OnRiderInfoMessageSend(DateTime? now=null){
			// Handler exceptions are swallowed so that the buffer is still cleared, the send time
			// recorded and waiters released.
			try
			{
				SendRiderInfo?.Invoke(this, new SendRiderInfoEventArgs(isMessageOrdered, lastRiderInfo));
			}
			catch
			{
			}

			lastRiderInfo = null;
			lastSentTime = now ?? UtcTimeSource.Now;
			isMessageOrdered = false;
			bufferCompletion?.TrySetResult(true);
		}

		private TimeSpan ComputeNextInterval(){
			// The remaining wait is the interval minus the time since the last send; with no
			// previous send the elapsed part is zero, which gives the full interval. The result is
			// clamped to the range from zero to the interval.
			var nextSendTime = minimumSendingInterval - (UtcTimeSource.Now - (lastSentTime ?? UtcTimeSource.Now));
			if (nextSendTime <= TimeSpan.Zero){
				return TimeSpan.Zero;
			}

			if (nextSendTime > minimumSendingInterval){
				return minimumSendingInterval;
			}

			return nextSendTime;
		}
	}
}
