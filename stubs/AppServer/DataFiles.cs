// Stand-in for the app's servers: the catalog files in Data/.
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AppServer
{
    /// <summary>
    /// Reads the files of Data/: JSON whose first lines are // comments saying what the file is.
    /// </summary>
    public sealed class DataFiles
    {
        private static readonly JsonDocumentOptions Options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

        public DataFiles(string folder)
        {
            Folder = folder;
        }

        public string Folder { get; }

        /// <summary>A fresh copy of a JSON file, which the caller may change.</summary>
        public JsonNode Json(string name)
        {
            return JsonNode.Parse(File.ReadAllText(Path.Combine(Folder, name)), documentOptions: Options);
        }

        /// <summary>The full path of a file of Data/ (videos, images, AR files).</summary>
        public string PathOf(string name)
        {
            return Path.Combine(Folder, name);
        }
    }
}
