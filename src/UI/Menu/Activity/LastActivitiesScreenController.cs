/*
 * Controls the last-activities screen: it tags crash reports with the screen name last_activities
 * and opens the training diary by awaiting its URL from the injected URI service.
 */
using Caliburn.Micro;
using Sydenor.Backend.Api;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI.Controller;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Menu.Activity
{
    public class LastActivitiesScreenController : AppScreenController
    {
        private MySydenorUris mySydenorUris;

        protected override void Awake()
        {
            base.Awake();
            
            SetCrashHandlerScreenName("last_activities");
            mySydenorUris = IoC.Get<MySydenorUris>();
        }

        public async void ShowTrainingDiary()
        {
            string url = await mySydenorUris.GetUrlForTrainingDiary();
            UIUtils.OpenUrl(url);
        }
    }
}
