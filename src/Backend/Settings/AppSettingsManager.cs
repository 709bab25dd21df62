/*
 * Wraps AppSettingsDao so that settings change through callbacks. SaveIf loads the stored object
 * and lets the callback edit it and decide whether to keep the change. On true, it saves the
 * object and publishes an AppSettingsChangedMessage on the UI thread. Save is SaveIf with a
 * callback that always agrees, and Init should run first so that a stored object exists.
 */
using System;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Settings
{
    [UsedImplicitly]
    public class AppSettingsManager : IDataEditable<AppSettingsData>
    {
        private readonly IEventAggregator messenger;

        private readonly AppSettingsDao dao;

        public AppSettingsManager(IEventAggregator messenger)
        {
            this.messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));

            this.dao = new AppSettingsDao();
        }

        public void Init(AppSettingsData initialSettings = null)
        {
            var settings = Load();
            // If settings are already stored they win, and initialSettings is ignored. Init never
            // publishes a change message.
            if (settings == null)
            {
                dao.Save(initialSettings ?? new AppSettingsData());
            }
        }

        public void Save(Action<AppSettingsData> dataActions)
        {
            SaveIf(s =>
            {
                dataActions(s);
                return true;
            });
        }

        public void SaveIf(Func<AppSettingsData, bool> dataActionsFunc)
        {
            var settings = Load();
            var saveAvailable = dataActionsFunc(settings);
            if (saveAvailable)
            {
                dao.Save(settings);
                messenger.PublishOnUIThread(new AppSettingsChangedMessage(settings));
            }
        }

        public AppSettingsData Load()
        {
            return dao.Load();
        }
    }
}
