/*
 * Sends network monitoring data for one activity id.
 */
using System;

namespace Sydenor.Backend.Training.Monitoring
{
    public interface ITrainingNetworkMonitoring
    {
        void Send(Guid activityId);
    }
}
