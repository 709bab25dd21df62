/*
 * Quits the application once neither touch input nor trainer power has been seen for the
 * inactivity timeout. On each frame, a touch or a power reading above zero stamps lastActive with
 * the current clock time. Otherwise the seconds elapsed since lastActive are compared with the
 * timeout.
 */
using System;
using PeldaRia.Configurations;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend;
using Sydenor.Backend.DeviceSet;
using Caliburn.Micro;
using UnityEngine;

namespace Sydenor.Utils.LorvaVo
{
    public class TgInactivityChecker : MonoBehaviourWithLog
    {

        /// <summary>
        /// One minute in debug builds and ten otherwise; for example, a release build quits on the
        /// first frame that comes more than 600 seconds after the last activity.
        /// </summary>
        private static readonly TimeSpan InactivityTimeout = BuildConfig.GetInstance().IsDebug ? TimeSpan.FromMinutes(1) : TimeSpan.FromMinutes(10);

        private DeviceSetManager deviceSetManager;


        private TimeSpan lastActive;


        private void Awake()
        {
            deviceSetManager = IoC.Get<DeviceSetManager>();
        }

        private void Start()
        {
            lastActive = Clock.Now;
        }

        private void Update()
        {
            if (CheckInputActivity())
                return;
            if (CheckTrainerActivity())
                return;

            if (Clock.SecondsSince(lastActive) > InactivityTimeout.TotalSeconds)
            {
                log.Info("Quitting due to inactivity");
                ApplicationUtils.Quit(0);
            }
        }

        private bool CheckInputActivity()
        {
            if (Input.touchCount > 0)
            {
                lastActive = Clock.Now;
                return true;
            }

            return false;
        }

        private bool CheckTrainerActivity()
        {
            // A missing device manager, bike set or power value counts as zero power, so it never
            // resets the timer.
            if ((deviceSetManager?.BikeDeviceSet?.CurrentValue(SydenorAttribute.Power)?.Value ?? 0) > 0)
            {
                lastActive = Clock.Now;
                return true;
            }

            return false;
        }
    }
}
