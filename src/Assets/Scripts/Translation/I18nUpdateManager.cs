/*
 * Downloads translation files on a repeating clock schedule and writes each locale's strings to
 * storage as JSON. The constructor builds the scheduler around UpdateTranslationsAsync.
 * RefreshAsync only hands control to that scheduler, so a fetch happens on the scheduler's timing
 * rather than on every refresh. A run sends one gateway request and saves every returned file per
 * locale through Process. It then publishes TranslationsUpdateFinishedMessage.
 */
using Caliburn.Micro;
using fastJSON;
using Sydenor;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Utils;
using Sydenor.Translation;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Assets.Scripts.Translation
{
    public class I18nUpdateManager : IRefreshable
    {
        public I18nUpdateManager(IStorageManager storageManager)
        {
            this.storageManager = storageManager;
            this.messenger = IoC.Get<IEventAggregator>();
            requestManager = IoC.Get<HttpRequestManager>();

            // The same 21600-second interval (6 × 60 × 60, six hours) sets the normal repeat and
            // also the retry delay after a failed run.
            simpleScheduler = SchedulePolicyFactory.ClockSchedulePolicyAsync(
                RefreshRepeatSeconds, UpdateTranslationsAsync
            );
        }

        async Task IRefreshable.RefreshAsync()
        {
            // CancellationToken.None means a run started from a refresh cannot be cancelled from
            // here.
            await simpleScheduler.RunIfScheduled(CancellationToken.None);
        }

        internal async Task<ScheduledActionResult> UpdateTranslationsAsync(CancellationToken token)
        {
            var translationRequest = new TranslationsGatewayApiOperation(token);

            try
            {
                var localazyData = await translationRequest.SendAsync(
                    requestManager, QueueId.ServiceRequests
                );

                var defaultLang = I18n.Instance.DefaultLang;

                foreach (var data in localazyData)
                {
                    Process(data, defaultLang);
                }

                // Sent only after every file has been saved, so if the request or any save throws,
                // the catch returns before this message.
                messenger.PublishOnCurrentThread(new TranslationsUpdateFinishedMessage());

                return ScheduledActionResultFactory.Successful;
            }
            catch(Exception e)
            {
                // Any exception ends the run as failed and asks for the next attempt after
                // RefreshRepeatSeconds, instead of letting the error leave the scheduler.
                return ScheduledActionResultFactory.FailedWithCustomSchedule(RefreshRepeatSeconds);
            }
        }

        private void Process(LocalazyTranslationData translationData, string defaultLang)
        {
            var fileName = translationData.FileName;

            foreach (var localeData in translationData.Locales)
            {
                // The default language maps to an empty code. With default "en", an "en" locale
                // goes to BuildRelativeLangPath("") and a "de" locale to
                // BuildRelativeLangPath("de").
                var relativeLangPath = I18nResourceReader.BuildRelativeLangPath(
                    localeData.TwoLetterCodeIso == defaultLang ? string.Empty : localeData.TwoLetterCodeIso
                );

                // Locales with null or empty content are not written, so any file saved earlier
                // for them stays as it was.
                if (localeData.Content == null || localeData.Content.Count <= 0)
                {
                    continue;
                }

                // The extension is dropped, so "strings.json" is saved as "strings" under the
                // language path.
                var localazyFilePath = Path.Combine(
                    relativeLangPath, Path.GetFileNameWithoutExtension(fileName)
                );

                storageManager.SaveString(localazyFilePath, JSON.ToJSON(localeData.Content));
            }
        }

        private const int RefreshRepeatSeconds = 6 * 60 * 60;

        private readonly IStorageManager storageManager;
        private readonly IEventAggregator messenger;
        private readonly HttpRequestManager requestManager;

        private readonly SchedulePolicyAsync simpleScheduler;
    }
}
