/*
 * Keeps a single running copy of the app per data folder and hands deep links from later copies to
 * the running one. The first copy opens the lock file exclusively, keeps it open and runs a named
 * pipe server; a later copy fails to open it, sends its first matching deep link argument over the
 * pipe, and StartAsSingletonApp returns false. Messages arriving at the server are passed to
 * DeepLinkArgsReceived. StopAsSingletonApp stops the pipe and releases and deletes the lock file,
 * with all state held in static fields.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Sydenor.Backend.Platform.Windows
{
    public static class WindowsAppSingleton
    {
        public delegate void DeepLinkArgsReceivedDelegate(string msg);
        /// <summary>
        /// Null-checked before each call, so no handler has to be assigned.
        /// </summary>
        public static DeepLinkArgsReceivedDelegate DeepLinkArgsReceived;

        const string LockName = "ROUVYWIN.lock";
        const string PipeName = "ROUVYWIN-Pipe";

        static string lockFileName;
        static string pipeName;
        /// <summary>
        /// Kept open while the app runs; closing it releases the lock.
        /// </summary>
        static FileStream lockFile = null;

        static WindowsAppPipeServer pipe = null;

        /// <summary>
        /// True means this process is the first copy and now owns the lock and pipe server; false
        /// means it forwarded its deep link and doesn't exit the process itself.
        /// </summary>
        public static bool StartAsSingletonApp()
        {
            // The pipe name derived next uses only the first 8 of the hash's 32 bytes, which gives
            // 16 hex characters after the dash.
            lockFileName = Path.Combine(UnityEngine.Application.persistentDataPath, LockName);
            // The pipe is named after the data folder too, so copies with other data folders keep
            // their own pipes (pipe names are machine-wide).
            pipeName = PipeName + "-" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(lockFileName)), 0, 8);

            // The server is only started by the copy that holds the lock, so at most one server
            // per data folder listens on the pipe name.
            if (LockFile(lockFileName))
            {
                StartServer();
                return true;
            }

            SendDeepLinkArgsToServer();
            return false;
        }

        public static void StopAsSingletonApp()
        {
            // Each part is set to null after release, so a second call does nothing.
            if (pipe != null)
            {
                pipe.Stop();
                pipe = null;
            }

            if (lockFile != null)
            {
                lockFile.Close();
                lockFile = null;
                // Deleted only after Close, since the open handle with no sharing would block the
                // delete on Windows.
                File.Delete(lockFileName);
            }
        }

        /// <summary>
        /// FileShare.None lets no other process open the file (off Windows, an exclusive lock on it),
        /// so a second copy's open throws IOException and reports false.
        /// </summary>
        private static bool LockFile(string lockPath)
        {
            try
            {
                lockFile = new FileStream(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        private static void StartServer()
        {
            pipe = new WindowsAppPipeServer(pipeName);
            pipe.Start(ReceivedDeepLinkArgs);
        }

        /// <summary>
        /// Sends just the first absolute URI argument whose scheme is com.sydenor, then stops; the
        /// executable path, for example, parses as a file URI and is skipped by the scheme check,
        /// and if nothing matches no message is sent.
        /// </summary>
        private static void SendDeepLinkArgsToServer()
        {
            foreach (var item in Environment.GetCommandLineArgs())
            {
                if (string.IsNullOrEmpty(item))
                    continue;

                if (Uri.TryCreate(item, UriKind.Absolute, out var uri))
                {
                    if (uri.Scheme != "com.sydenor")
                        continue;

                    WindowsAppPipeClient.SendMessageToServer(pipeName, item);
                    return;
                }
            }
        }

        private static void ReceivedDeepLinkArgs(string msg)
        {
            DeepLinkArgsReceived?.Invoke(msg);
        }
    }
}
