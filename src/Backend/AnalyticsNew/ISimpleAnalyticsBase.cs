/*
 * A single parameterless Send method that returns a Task.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.AnalyticsNew
{
    public interface ISimpleAnalyticsBase
    {
        Task Send();
    }
}
