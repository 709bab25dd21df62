// Stand-in for Mapbox.Json, the Mapbox SDK's copy of Newtonsoft.Json: its types hand on to the
// served Newtonsoft.Json, so converters and readers of either kind work together.
using System.IO;

namespace Mapbox.Json
{
    public class JsonSerializer : Newtonsoft.Json.JsonSerializer
    {
    }

    public class JsonTextReader : Newtonsoft.Json.JsonTextReader
    {
        public JsonTextReader(TextReader reader) : base(reader)
        {
        }
    }
}
