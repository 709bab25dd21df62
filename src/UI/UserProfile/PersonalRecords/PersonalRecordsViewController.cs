/*
 * Loads personal records for the PersonalRecordsView on the same GameObject. Awake resolves the
 * records and user managers from the IoC container and finds the view. Start begins an async load
 * that groups the records by type into Data and then asks the view to repopulate. UnitSystem reads
 * the current user's setting on each access.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.PersonalRecords;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.Backend.User;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.UserProfile.PersonalRecords
{
    public class PersonalRecordsViewController : ViewController
    {
        /// <summary>
        /// Records grouped by type, in the order they were returned; the view reads this after
        /// LoadData calls Repopulate.
        /// </summary>
        public readonly Dictionary<PersonalRecordType, List<PersonalRecordItem>> Data = new ();

        private IPersonalRecordsManager personalRecordsManager;
        private PersonalRecordsView view;

        private IUserManager userManager;

        public UnitSystem UnitSystem => userManager.GetUser().UnitSystem;

        protected override void Awake()
        {
            base.Awake();

            personalRecordsManager = IoC.Get<IPersonalRecordsManager>();
            userManager = IoC.Get<IUserManager>();

            view = GetComponent<PersonalRecordsView>();
        }

        protected override void Start()
        {
            base.Start();

            LoadData();
        }

        private async void LoadData()
        {
            var items = await personalRecordsManager.GetPersonalRecordsAsync();

            // If the view was destroyed during the await, it stops before touching Data or the
            // view.
            if (IsDestroyed)
            {
                return;
            }

            foreach (var item in items)
            {
                // The first record of a type creates its list; later ones are appended to it.
                if (!Data.ContainsKey(item.Type))
                {
                    Data.Add(item.Type, new List<PersonalRecordItem>());
                }

                Data[item.Type].Add(item);
            }

            view.Repopulate();
        }
    }
}
