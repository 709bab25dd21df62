// Stand-in for the app's servers: the storage of what users create.
using System.IO;
using System.Text.Json;

namespace AppServer
{
    /// <summary>
    /// Keeps each collection as a JSON file {name}.json in the data folder, so that what users
    /// create lasts from one start of the service to the next.
    /// </summary>
    public sealed class Store
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { WriteIndented = true, IncludeFields = true };

        private readonly string folder;

        public Store(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
        }

        /// <summary>The saved collection, or a new one when nothing was saved under name.</summary>
        public T Load<T>(string name) where T : new()
        {
            var path = PathOf(name);
            return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), Options) : new T();
        }

        /// <summary>Writes the collection; callers hold the collection's lock.</summary>
        public void Save<T>(string name, T value)
        {
            var path = PathOf(name);
            File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(value, Options));
            File.Move(path + ".tmp", path, true);
        }

        private string PathOf(string name)
        {
            return Path.Combine(folder, name + ".json");
        }
    }
}
