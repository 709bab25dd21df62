// Stand-in for SnowplowTracker.Payloads.Contexts: contexts sent with events, each a
// self-describing JSON; the desktop and mobile ones use Snowplow's published schemas.
using System.Collections.Generic;

namespace SnowplowTracker.Payloads.Contexts
{
    /// <summary>
    /// A context attached to events.
    /// </summary>
    public interface IContext
    {
        SelfDescribingJson GetJson();
    }

    /// <summary>
    /// A context with a schema and fields set one by one.
    /// </summary>
    public abstract class FieldsContext<T> : IContext where T : FieldsContext<T>
    {
        private readonly Dictionary<string, object> data = new Dictionary<string, object>();

        protected string Schema { get; set; }

        public SelfDescribingJson GetJson()
        {
            return new SelfDescribingJson(Schema, new Dictionary<string, object>(data));
        }

        /// <summary>
        /// Build only casts and returns this here; the Snowplow Unity tracker's contexts check
        /// their required fields in Build and throw when one is missing.
        /// </summary>
        public T Build()
        {
            return (T)this;
        }

        protected T Set(string key, object value)
        {
            if (value != null)
            {
                data[key] = value;
            }

            return (T)this;
        }
    }

    /// <summary>
    /// A context of any schema.
    /// </summary>
    public class GenericContext : FieldsContext<GenericContext>
    {
        public GenericContext SetSchema(string schema)
        {
            Schema = schema;
            return this;
        }

        public GenericContext Add(string key, object value)
        {
            return Set(key, value);
        }

        public GenericContext AddDict(Dictionary<string, object> values)
        {
            foreach (KeyValuePair<string, object> pair in values)
            {
                Set(pair.Key, pair.Value);
            }

            return this;
        }
    }

    /// <summary>
    /// Snowplow's desktop_context.
    /// </summary>
    public class DesktopContext : FieldsContext<DesktopContext>
    {
        public DesktopContext()
        {
            Schema = "iglu:com.snowplowanalytics.snowplow/desktop_context/jsonschema/1-0-0";
        }

        public DesktopContext SetOsType(string value) => Set("osType", value);
        public DesktopContext SetOsVersion(string value) => Set("osVersion", value);
        public DesktopContext SetOsIs64Bit(bool value) => Set("osIs64Bit", value);
        public DesktopContext SetDeviceManufacturer(string value) => Set("deviceManufacturer", value);
        public DesktopContext SetDeviceModel(string value) => Set("deviceModel", value);
        public DesktopContext SetDeviceProcessorCount(int value) => Set("deviceProcessorCount", value);
    }

    /// <summary>
    /// Snowplow's mobile_context.
    /// </summary>
    public class MobileContext : FieldsContext<MobileContext>
    {
        public MobileContext()
        {
            Schema = "iglu:com.snowplowanalytics.snowplow/mobile_context/jsonschema/1-0-1";
        }

        public MobileContext SetOsType(string value) => Set("osType", value);
        public MobileContext SetOsVersion(string value) => Set("osVersion", value);
        public MobileContext SetDeviceManufacturer(string value) => Set("deviceManufacturer", value);
        public MobileContext SetDeviceModel(string value) => Set("deviceModel", value);
        public MobileContext SetAndroidIdfa(string value) => Set("androidIdfa", value);
        public MobileContext SetAppleIdfv(string value) => Set("appleIdfv", value);
    }
}
