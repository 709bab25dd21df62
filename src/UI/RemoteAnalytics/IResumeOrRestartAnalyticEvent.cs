/*
 * Analytics event builder recording a resume-or-restart choice, chained into SendAsync.
 */
using Sydenor.UI.RemoteAnalytics.Model;
using System.Threading.Tasks;

namespace Sydenor.UI.RemoteAnalytics
{
    public interface IResumeOrRestartAnalyticEvent
    {
        IResumeOrRestartAnalyticEvent WithUserChoice(ResumeOrRestartChoice resumeOrRestartChoice);
        Task SendAsync();
        /// <summary>
        /// Nested enum Timeout, Resume or FromStart; Timeout is the zero default.
        /// </summary>
        public enum ResumeOrRestartChoice
        {
            Timeout,
            Resume,
            FromStart
        }
    }
}
