/*
 * Stores and loads one user's career data through the storage inherited from BaseDao, under keys
 * built with CreateUserKey and CreateKey. The info and achievements entries sit under a per-user
 * career directory key, while the levels tree and the histogram use keys that carry no user id.
 * Saving per-user data fills a zero id with the DAO's UserId and rejects any other nonzero id.
 * Loading info drops the record when the id check fails. TryReorganize moves info stored directly
 * at the directory key to the nested info key.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Histogram;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Storage;
using static Sydenor.Backend.Storage.StorageManager;

namespace Sydenor.Backend.Career
{
    public class CareerDao : BaseDao
    {
        /// <summary>
        /// Per-user directory; the info and achievements keys are nested under it, so each user's
        /// entries are kept apart.
        /// </summary>
        private string CareerUserDirectoryKey => CreateUserKey(UserId, "career");
        private string CareerInfoDataKey => CreateKey(CareerUserDirectoryKey, "career");
        /// <summary>
        /// Built without a user id, so every CareerDao instance reads and writes the same levels
        /// entry; the histogram key below works the same way.
        /// </summary>
        private static string CareerLevelsTreeKey => CreateKey("career", "levels");
        private static string CareerHistogramKey => CreateKey("career", "histogram");
        private string CareerAchievementsDataKey => CreateKey(CareerUserDirectoryKey, "achievements");

        public CareerDao(int userId, IStorageManager storageManager = null)
            : base(storageManager)
        {
            UserId = userId;
        }

        public int UserId { get; }

        public List<CareerMainLevelData> LoadCareerLevelsTree() => base.storage.LoadJson<List<CareerMainLevelData>>(CareerLevelsTreeKey);

        public void Save(List<CareerMainLevelData> tree)
        {
            if (tree == null)
            {
                throw new ArgumentNullException(nameof(tree));
            }

            base.storage.SaveJson(CareerLevelsTreeKey, tree);
        }

        public CareerInfoData LoadCareerInfoData()
        {
            CareerInfoData data = base.storage.LoadJson<CareerInfoData>(CareerInfoDataKey);
            // When CheckId returns false for the loaded record, this user id and this key, the
            // caller gets null instead of the record.
            if (!CheckId(data, UserId, CareerInfoDataKey))
            {
                data = null;
            }

            return data;
        }

        public void Save(CareerInfoData careerInfo)
        {
            if (careerInfo == null)
            {
                throw new ArgumentNullException(nameof(careerInfo));
            }

            // Zero means the id is unassigned and is filled in. Example: with UserId 42, Id 0 is
            // saved as 42, Id 42 is saved as is, and Id 7 throws before anything is written.
            if (careerInfo.Id == 0)
            {
                careerInfo.Id = UserId;
            }
            else if (careerInfo.Id != UserId)
            {
                throw new ArgumentException(
                    $"The id {careerInfo.Id} of careerInfo does not match local user id {UserId}",
                    nameof(careerInfo));
            }

            base.storage.SaveJson(CareerInfoDataKey, careerInfo);
        }

        public void Save(CareerHistogramData histogram)
        {
            if (histogram == null)
            {
                throw new ArgumentNullException(nameof(histogram));
            }

            this.storage.SaveJson(CareerHistogramKey, histogram);
        }

        public CareerHistogramData LoadCareerHistogram() => this.storage.LoadJson<CareerHistogramData>(CareerHistogramKey);

        public List<CareerAchievementData> LoadCareerAchievements() =>
            base.storage.LoadJson<List<CareerAchievementData>>(CareerAchievementsDataKey, p =>
            {
                p.UseUTCDateTime = false;
            });

        public void Save(List<CareerAchievementData> achievements)
        {
            if (achievements == null)
            {
                throw new ArgumentNullException(nameof(achievements));
            }

            // Every entry is checked before the write. A mismatching id throws out of ForEach, so
            // nothing is saved, but entries earlier in the list whose id was zero have already
            // been set to UserId.
            achievements.ForEach(a =>
            {
                if (a.UserId == 0)
                {
                    a.UserId = UserId;
                }
                else if (a.UserId != UserId)
                {
                    throw new ArgumentException(
                        $"The id {a.UserId} of careerInfo does not match local user id {UserId}", nameof(a));
                }
            });

            base.storage.SaveJson(CareerAchievementsDataKey, achievements, p =>
            {
                p.UseUTCDateTime = false;
            });
        }

        public override void RemoveAll()
        {
            // Also deletes the levels tree and histogram entries, whose keys carry no user id, as
            // well as this user's info and achievements.
            storage.Delete(CareerLevelsTreeKey);
            storage.Delete(CareerInfoDataKey);
            storage.Delete(CareerAchievementsDataKey);
            storage.Delete(CareerHistogramKey);
        }

        /// <summary>
        /// Reads info stored at the bare directory key. If any is found, it is saved under the
        /// nested info key through Save, which applies the id rule, and then the old entry is
        /// deleted. If Save throws on an id mismatch, the old entry is kept.
        /// </summary>
        public void TryReorganize()
        {
            var directory = CreateUserKey(UserId, "career");
            CareerInfoData data = this.storage.LoadJson<CareerInfoData>(directory);
            if (data == null)
            {
                return;
            }

            this.Save(data);

            this.storage.Delete(directory);
        }
    }
}
