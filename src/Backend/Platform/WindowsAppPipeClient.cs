/*
 * Sends one UTF-8 string to a named pipe on the local machine; Connect blocks until the pipe is
 * available, and Close ends the stream so the server sees the message as complete.
 */
using System.IO.Pipes;
using System.Text;

namespace Sydenor.Backend.Platform
{
    public static class WindowsAppPipeClient
	{
		public static void SendMessageToServer(string pipeName, string msg)
		{
			NamedPipeClientStream client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out);
			client.Connect();

			byte[] buffer = Encoding.UTF8.GetBytes(msg);				
			client.Write(buffer, 0, buffer.Length);
			client.Flush();
			client.Close();						
		}
	}
}
