/*
 * Builds the multiplayer message payloads for the local rider from a route training: a RiderInfo
 * profile and a per-update RiderRuntimeData. All values are read from training.MainRider and the
 * training's state flags, and nothing is kept between calls. CreateOnlineRaceRuntimeData starts
 * from CreateNormalRuntimeData and then overrides status and time with race rules, so a change to
 * the base method also reaches race packets.
 */
using MPCommon;
using MPCommon.Messages;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Event;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using UnityEngine;

namespace Sydenor.Backend.Network
{
    public static class NetworkRuntimeDataFactory
    {
        /// <summary>
        /// Scales each 0..1 channel to a byte by truncation, so 0.5 becomes 127 and 1.0 becomes
        /// 255; alpha is not sent.
        /// </summary>
        private static MPColor GetMPColor(Color color)
        {
            return new MPColor((byte)(color.r * 255f), (byte)(color.g * 255f), (byte)(color.b * 255f));
        }
        
        public static RiderInfo CreateRiderInfo(RouteTraining training)
        {
            var rider = training.MainRider;
            // Gender maps every non-male value to Female, and CareerLevelIndex falls back to 0xff
            // when the training has no career session.
            var info = new RiderInfo
            {
                Username = rider.Username,
                Id = rider.UserId,
                IsRace = training.IsRaceOrTimeTrialMode,
                Gender = rider.Gender == Sydenor.Backend.User.UserGender.Male ? MPCommon.Messages.RiderGender.Male : MPCommon.Messages.RiderGender.Female,
                Color = GetMPColor(rider.UserColor),
                ColorSkin = GetMPColor(rider.SkinColor),
                JerseyId = (ushort)rider.JerseyId,
                Weight = (float)rider.Weight,
                AvatarUrl = rider.AvatarUrl,
                Ftp = (float)rider.Ftp,
                CountryCode = rider.CountryCode,
                Team = rider.Team,
                CareerLevelIndex = (byte)(training.CareerSession?.CurrentLevelIndex ?? 0xff),
                AvatarInfo = rider.AvatarSetup.ToAvatarInfo()
            };
            // First and last names are added only for race trainings whose online race reports
            // IsExternal; every other payload leaves them unset.
            if (training is RaceTraining raceTraining && raceTraining.OnlineRace.IsExternal())
            {
                info.Firstname = rider.Firstname;
                info.Lastname = rider.Lastname;
            }
            return info;
        }
        
        public static RiderRuntimeData CreateNormalRuntimeData(RouteTraining training)
        {
            RiderRuntimeData runtimeData = new RiderRuntimeData();
            
            var rider = training.MainRider;
            runtimeData.Id = rider.UserId;
            var cadence = rider.GetCurrentValue(SydenorAttribute.Cadence);
            // A missing cadence is sent as NaN, while a missing power below is sent as 0.
            runtimeData.Cadence = double.IsNaN(cadence) ? float.NaN : (float)cadence;
            var power = rider.GetCurrentValue(SydenorAttribute.Power);
            runtimeData.Power = double.IsNaN(power) ? 0 : (float)power;
            // Time is always 0 here; CreateOnlineRaceRuntimeData fills it in for races.
            runtimeData.Time = 0;
            runtimeData.Distance = (float)rider.RouteDistance;
            runtimeData.Speed = (float)rider.Speed;

            // Flags are checked in this order, so a training that is both prepared and paused
            // reports Prepared, and Running is used only when none of the three is set.
            if (training.IsPrepared)
            {
                runtimeData.Status = RiderStatus.Prepared;
            }
            else if (training.IsPaused)
            {
                runtimeData.Status = RiderStatus.Paused;
            }
            else if (training.IsFinished)
            {
                runtimeData.Status = RiderStatus.Finished;
            }
            else
            {
                runtimeData.Status = RiderStatus.Running;
            }

            return runtimeData;
        }

        public static RiderRuntimeData CreateOnlineRaceRuntimeData(RaceTraining training, SplitResult finishResult)
        {
            RiderRuntimeData dataToSend = CreateNormalRuntimeData(training);

            // A finish result wins over every training flag, and its Time is sent unchanged.
            if (finishResult != null)
            {
                dataToSend.Status = RiderStatus.Finished;
                dataToSend.Time = finishResult.Time;
            }
            else if (training.IsPrepared)
            {
                // Before the start the time is reset to 0.
                dataToSend.Status = RiderStatus.Prepared;
                dataToSend.Time = 0;
            }
            else
            {
                dataToSend.Status = RiderStatus.Running;
                // Event time is converted to whole milliseconds by truncation, so 12.3456 becomes
                // 12345. Any other state, including paused, is sent as Running.
                dataToSend.Time = (uint)(training.EventTime * 1000);
            }

            return dataToSend;
        }
    }
}
