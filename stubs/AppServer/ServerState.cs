// Stand-in for the app's servers: what every group of calls shares.
using System;

namespace AppServer
{
    /// <summary>
    /// The shared state of the service: the saved data of users, the catalog files and the
    /// accounts and activities that several groups of calls read.
    /// </summary>
    public sealed class ServerState
    {
        public ServerState(Store store, DataFiles data, Uri baseUri)
        {
            Store = store;
            Data = data;
            BaseUri = baseUri;
            Users = new Users(store, data);
            Activities = new ActivityStore(store);
        }

        /// <summary>What users create, kept as JSON in the data folder.</summary>
        public Store Store { get; }

        /// <summary>The catalog: what the server holds before any user comes (Data/).</summary>
        public DataFiles Data { get; }

        /// <summary>The address the service listens on, for absolute URLs in answers.</summary>
        public Uri BaseUri { get; }

        public Users Users { get; }

        public ActivityStore Activities { get; }

        /// <summary>An absolute URL on this service for path (which starts with a slash).</summary>
        public string Url(string path)
        {
            return new Uri(BaseUri, path).ToString();
        }
    }
}
