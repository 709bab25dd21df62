// Stand-in for the app's servers: starts the service on the address src/StreamingAssets/sydenor.ini names.
using System;
using System.IO;

namespace AppServer
{
    /// <summary>
    /// Starts the service on 127.0.0.1:5080. Setting (environment variable): APPSERVER_DATA_DIR, the
    /// folder where it keeps what users create (default a folder under the system's temp folder).
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var dataDir = Environment.GetEnvironmentVariable("APPSERVER_DATA_DIR");
            if (string.IsNullOrEmpty(dataDir))
            {
                dataDir = Path.Combine(Path.GetTempPath(), "appserver-data");
            }
            Server.Create("http://127.0.0.1:5080", dataDir).Run();
        }
    }
}
