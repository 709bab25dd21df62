/*
 * Builds partner activity data from a workout detail JSON object. It reads the ids, decodes the
 * "timeseries" string from base64 zlib-compressed JSON into an array, and turns each array entry
 * into an attribute with its list of samples. Entries with an unknown attribute id or no data are
 * logged and dropped. A timeseries that cannot be decoded or parsed raises ArgumentException
 * naming the workout id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Api;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Route.VirtualPartner
{
    public static class VirtualPartnerActivityDataFactory
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        
        public static VirtualPartnerActivityData ParseVirtualPartnerActivity(IDictionary<string, object> json)
        {
            var id = JsonConvertor.GetInt(json, "workoutid", 0);
            var userId = JsonConvertor.GetInt(json, "userid", 0);
            var srcTimeseries = JsonConvertor.GetString(json, "timeseries", null);
            
            List<object> tsJsonArray;
            Dictionary<SydenorAttribute, List<double>> timeseries;
            try
            {
                // Any exception from decoding or parsing, including a result that is not a JSON
                // array, is rethrown wrapped. A parse result of null becomes an empty array.
                srcTimeseries = EncoderUtils.FromBase64ZlibCompressedString(srcTimeseries);
                tsJsonArray = ((List<object>)fastJSON.JSON.Parse(srcTimeseries)) ?? new List<object>(0);
            }
            catch (Exception e)
            {
                throw new ArgumentException($"Wrong timeseries format for id: {id}", e);
            }

            // This step is outside the try. An entry that is not a JSON object throws
            // InvalidCastException, and two entries with the same attribute make ToDictionary
            // throw.
            timeseries = tsJsonArray.Cast<IDictionary<string, object>>()
                .Select(ParseJsonTimeseries)
                .Where(t => t != null)
                .ToDictionary(t => t.Item1, t => t.Item2);
            
            return new VirtualPartnerActivityData
            {
                Id = id,
                UserId = userId,
                Timeseries = timeseries
            };
        }
        
        private static Tuple<SydenorAttribute, List<double>> ParseJsonTimeseries(IDictionary<string,object> json)
        {
            // The id is read from the "meta" object's "atributeid" key, with 0 when the key is
            // missing; the result is kept only if it is a defined SydenorAttribute value.
            var attribute = (SydenorAttribute)JsonConvertor.GetInt((IDictionary<string,object>) json["meta"], "atributeid", 0);
            if (!Enum.IsDefined(typeof(SydenorAttribute), attribute))
            {
                Log.Error("ParseJsonTimeseries unknown attribute: " + attribute);
                return null;
            }
            var jsonData = (List<object>)json["data"];
            if (jsonData == null)
            {
                Log.Error("ParseJsonTimeseries no data for attribute: " + attribute);
                return null;
            }

            var data = jsonData.Select(x => JsonConvertor.ParseDouble(x));
            // Example: 36 becomes 10.
            if (attribute == SydenorAttribute.Speed) //From km/h to m/s
                data = data.Select(x => x / 3.6f);

            // ToList runs the deferred conversion once, so the stored list holds plain values.
            var list = data.ToList();
            
            return Tuple.Create(attribute, list);
        }
    }
}
