/*
 * Maps parsed trainer JSON into TrainerData objects. A null input list gives null. Within an
 * entry, a missing id becomes 0, and the power curve array is converted element by element to
 * doubles.
 */
using Sydenor.Backend.Api;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Device.Trainers
{
    public static class TrainerDataFactory
    {
        public static IReadOnlyList<TrainerData> ParseTrainerList(IEnumerable<object> json)
        {
            if (json == null) return null;
            return JsonConvertor.ParseList(json, ParseTrainer);
        }

        private static TrainerData ParseTrainer(IDictionary<string, object> json)
        {
            return new TrainerData()
            {
                TrainerId = JsonConvertor.GetInt(json, "id", 0),
                Name = JsonConvertor.GetString(json, "name"),
                PowerCurve = JsonConvertor.ParseList<object, double>(
                        JsonConvertor.GetJsonArray(json, "powercurve"),
                        JsonConvertor.ParseDouble)
                    .ToArray(),
                ResistanceLevel = JsonConvertor.GetString(json, "resistancelevel"),
                Class = JsonConvertor.GetString(json, "trainerclass"),
                Brand = JsonConvertor.GetString(json, "brand"),
                IsFeatured = JsonConvertor.GetBool(json, "featured"),
            };
        }
    }
}
