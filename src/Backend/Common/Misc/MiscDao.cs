/*
 * Persists two app-wide values as JSON under keys built from the "misc" root: the customer care
 * contact and a map of event image URLs. Loads and saves go straight through the inherited
 * storage.
 */
using System.Collections.Generic;
using Sydenor.Backend.Common.Misc.CustomerCare;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Common.Misc
{
    /// <summary>
    /// Stores the app-wide odds and ends of <see cref="MiscApiManager"/> under "misc/".
    /// </summary>
    public class MiscDao : BaseDao
    {
        private const string Root = "misc";
        private static readonly string CustomerCareKey = StorageManager.CreateKey(Root, "customer_care");
        private static readonly string EventImagesKey = StorageManager.CreateKey(Root, "event_images");

        public override void RemoveAll()
        {
            storage.DeleteAll(Root);
            storage.Delete(CustomerCareKey);
            storage.Delete(EventImagesKey);
        }

        public CustomerCareContactData LoadCustomerCareContact()
        {
            // Unlike LoadEventImages, this has no fallback and returns whatever LoadJson gives for
            // the key.
            return storage.LoadJson<CustomerCareContactData>(CustomerCareKey);
        }

        public void SaveCustomerCareContact(CustomerCareContactData contact)
        {
            storage.SaveJson(CustomerCareKey, contact);
        }

        /// <summary>
        /// Known image URLs of events, by "{type}/{id}".
        /// </summary>
        public Dictionary<string, string> LoadEventImages()
        {
            // A missing or null stored value gives an empty dictionary, so callers can add entries
            // and save without checking for null.
            return storage.LoadJson<Dictionary<string, string>>(EventImagesKey) ?? new Dictionary<string, string>();
        }

        public void SaveEventImages(Dictionary<string, string> images)
        {
            storage.SaveJson(EventImagesKey, images);
        }
    }
}
