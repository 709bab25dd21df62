/*
 * Fetches the user's personal records, and looks for records in an activity ridden by a real
 * rider. Both calls are asynchronous and return PersonalRecordItem lists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.PersonalRecords
{
    public interface IPersonalRecordsManager
    {
        Task<List<PersonalRecordItem>> GetPersonalRecordsAsync();

        Task<List<PersonalRecordItem>> AnalyzeActivityForRecordsAsync(ActivityData data, IRealRider realRider);
    }
}
