/*
 * Model of a plan tag that keeps its color as the raw string and parses it each time Color is
 * read. A parse failure is logged as a warning and falls back to white, so a malformed color
 * string does not raise out of the getter.
 */
using System;
using NLog;
using Sydenor.Backend.TrainingPlan.Model.DataContainer;
using Sydenor.Utils;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.Backend.TrainingPlan.Model
{
    public class TrainingPlanTag
    {
        public TrainingPlanTag(TrainingPlanTagData container)
        {
            Id = container.Id;
            Name = container.Name;
            this.colorString = container.ColorString;
        }

        public int Id { get; }
        public string Name { get; }
        public Color Color
        {
            get
            {
                try
                {
                    // The result is not cached, so every read parses again, and a bad value logs a
                    // warning on each read.
                    return ColorUtils.FromHex(colorString);
                }
                catch (Exception e)
                {
                    Log.Warn(e, "Tag Color not matched required #rgb format." + $"Passed value {colorString}");
                    return Color.white;
                }
            }
        }

        private readonly string colorString;
        private static readonly ILogger Log = SydenorLogger.GetLogger();
    }
}
