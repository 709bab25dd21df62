/*
 * Charge reply holding the resulting balance; BalanceResult starts as an empty BalanceResultData.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Coins.Model
{
    public class ChargeResponseData
    {
        [DataMember(Name = "balance")]
        public BalanceResultData BalanceResult { get; set; } = new BalanceResultData();
    }
}
