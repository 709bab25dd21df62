using System;
using System.Collections.Generic;
using Sydenor.Backend.Training.Sample;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Produces training samples and keeps the latest one per attribute.
    /// </summary>
    public interface ISampleSource
    {
        event EventHandler<TrainingSample> SampleChanged;

        IEnumerable<TrainingSample> CurrentValues { get; }

        IEnumerable<SydenorAttribute> SupportedAttributes { get; }

        /// <summary>
        /// Latest sample of the attribute, or null when none was recorded.
        /// </summary>
        TrainingSample CurrentValue(SydenorAttribute attribute);
    }
}
