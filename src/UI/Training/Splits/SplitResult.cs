/*
 * Copies one backend split-result row into a plain object of its own, so display code can
 * overwrite Position or other fields without changing the source data.
 */
using System;

namespace Sydenor.UI.Training.Splits
{
    public class SplitResult
    {
        public int UserId;
        public int Position;
        public TimeSpan Time;
        public string NameShort;
        public string NameLong;
        public string UserAvatarUrl;

        public SplitResult(Backend.Route.Detail.UserSplitResultData data)
        {
            UserId = data.UserId;
            Position = data.Position;
            Time = data.Time;
            NameShort = data.NameShort;
            NameLong = data.NameLong;
            UserAvatarUrl = data.UserAvatarUrl;
        }
    }
}
