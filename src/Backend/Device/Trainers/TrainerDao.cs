/*
 * Persists the whole trainer list as JSON under one fixed storage key. Saving replaces the stored
 * list, RemoveAll deletes that key, and a null list is rejected before anything is written.
 */
using System;
using Sydenor.Backend.Storage;
using System.Collections.Generic;

namespace Sydenor.Backend.Device.Trainers
{
    public class TrainerDao : BaseDao
    {
        public List<TrainerData> LoadTrainers()
        {
            return storage.LoadJson<List<TrainerData>>(GetTrainersKey());
        }

        public void SaveTrainers(IEnumerable<TrainerData> trainers)
        {
            if (trainers == null)
            {
                throw new ArgumentNullException(nameof(trainers));
            }

            storage.SaveJson(GetTrainersKey(), trainers);
        }

        public override void RemoveAll()
        {
            storage.Delete(GetTrainersKey());
        }

        private static string GetTrainersKey()
        {
            return StorageManager.CreateKey("trainers", "trainers");
        }
    }
}
