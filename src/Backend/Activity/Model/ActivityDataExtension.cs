/*
 * Turns the serialized time series map, with numeric string keys and value lists, back into
 * attribute-keyed buffers. It is the reverse of SetTimeSeries.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Training.Sample;

namespace Sydenor.Backend.Activity.Model
{
    public static class ActivityDataExtension
    {
        /// <summary>
        /// Extension method that converts the 'Timeseries-format' {string, List&lt;double&gt;} dictionary
        /// to {SydenorAttribute, ActivityValuesBuffer} format.
        /// </summary>
        public static Dictionary<SydenorAttribute, ActivityValuesBuffer> GetTimeSeriesDictionary(
            this Dictionary<string, List<double>> thiz)
        {
            return thiz.ToDictionary(
                pair => (SydenorAttribute) int.Parse(pair.Key),
                pair =>
                {
                    var valuesBuffer = new ActivityValuesBuffer();
                    // Values are added in list order, so sample order is preserved.
                    pair.Value.ForEach(val => valuesBuffer.Add(val));
                    return valuesBuffer;
                });
        }
    }
}
