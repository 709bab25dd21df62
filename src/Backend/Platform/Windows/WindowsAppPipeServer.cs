/*
 * Receives deep-link argument strings from other processes over a named pipe and passes each one
 * to a callback. Start creates the pipe and a listening thread. Listen blocks for a client,
 * collects its UTF-8 bytes into one string, invokes the callback, then replaces the pipe for the
 * next client. Stop sets a flag and sends the exit message through WindowsAppPipeClient to wake
 * the blocked thread, waits briefly, then aborts the thread and closes the pipe. The server field
 * and the two atomic flags are shared between the caller's thread and the listener.
 */
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using Sydenor.Backend.Utils.Threading;

namespace Sydenor.Backend.Platform.Windows
{
	public class WindowsAppPipeServer
	{	
		private const string ExitMessage = "X";
		
		private readonly string pipeName;
		
		private NamedPipeServerStream server;

		private WindowsAppSingleton.DeepLinkArgsReceivedDelegate deepLinkArgsReceived;
		
		private Thread listeningThread;

		/// <summary>
		/// Set by Listen while its loop runs; Stop only sends the exit message and waits when this
		/// is true.
		/// </summary>
		private AtomicBool threadRunning;
		
		private AtomicBool threadShouldStop;

		public WindowsAppPipeServer(string pipeName)
		{
			this.pipeName = pipeName;

			threadRunning = new AtomicBool(false);
			threadShouldStop = new AtomicBool(false);
		}
		
		public void Start(WindowsAppSingleton.DeepLinkArgsReceivedDelegate deepLinkArgsReceived)
		{
			this.deepLinkArgsReceived = deepLinkArgsReceived;
						
			// A single server instance, so at most one client is connected at a time; byte mode,
			// which every platform has (message mode is Windows-only).
			server = new NamedPipeServerStream(
				pipeName, 
				PipeDirection.In, 
				1, 
				PipeTransmissionMode.Byte);

			listeningThread = new Thread(Listen);
			listeningThread.Start();
		}

		public void Stop()
		{
			if (threadRunning.Value)
			{
				try
				{
					threadShouldStop.Value = true;
					if (server != null)
					{
						// WaitForConnection blocks, so connecting and sending ExitMessage is what
						// lets Listen reach its threadShouldStop check and leave the loop.
						WindowsAppPipeClient.SendMessageToServer(pipeName, ExitMessage);
					}
					// Polls every 10 ms, up to 16 times, for Listen to clear threadRunning; after
					// that the thread is aborted either way.
					for (int i = 0; i < 16 /* wait max 160ms */ && threadRunning.Value; ++i)
					{
						Thread.Sleep(10);
					}
				}
				catch (Exception) { }
			}

			if (listeningThread != null)
			{
				try
				{
					listeningThread.Abort();
					listeningThread = null;
				}
				catch (Exception)
				{
				}
			}

			if (server != null)
			{
				try
				{
					server.Close();
					server = null;
				}
				catch (Exception) { }
			}

		}

		private void Listen()
		{
			threadRunning.Value = true;

			byte[] buffer = new byte[256];
			StringBuilder receivedMessage = new StringBuilder();

			while (!threadShouldStop.Value)
			{
				try
				{
					// Blocks until a client connects, so the threadShouldStop check only runs
					// between connections.
					server.WaitForConnection();

					if (server.IsConnected)
					{
						receivedMessage.Clear();

						bool messageComplete;
						do
						{
							int numberOfBytesRead = server.Read(buffer, 0, buffer.Length);
							if (numberOfBytesRead == 0)
							{
								break;
							}
							// A short read, or the client closing the pipe (a read of 0), ends the
							// message; larger messages arrive in 256-byte chunks.
							messageComplete = numberOfBytesRead < buffer.Length;
							
							string msg = Encoding.UTF8.GetString(buffer, 0, numberOfBytesRead);
							if (string.IsNullOrEmpty(msg))
							{
								break;
							}
							receivedMessage.Append(msg);
							
						} while (!messageComplete);

						string message = receivedMessage.ToString();
						// A message equal to ExitMessage ends the loop without reaching the
						// callback and without recreating the pipe.
						if (message == ExitMessage)
						{
							break;
						}

						deepLinkArgsReceived?.Invoke(message);
					}
				}
				catch (ThreadAbortException)
				{
					// ResetAbort lets the thread leave through break and clear threadRunning,
					// instead of ending inside the catch.
					Thread.ResetAbort();
					break;
				}
				catch (Exception) { }

				// A single-instance pipe serves one connection, so after each message or error it
				// is closed and replaced before the next wait.
				if (server != null)
				{
					server.Close();
					server = null;
					server = new NamedPipeServerStream(
						pipeName, 
						PipeDirection.In, 
						1, 
						PipeTransmissionMode.Byte);
				}
			}
			
			threadRunning.Value = false;
		}
	}
}
