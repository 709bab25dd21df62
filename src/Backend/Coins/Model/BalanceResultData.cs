/*
 * Holds the wallet balance read from the JSON field amount.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Coins.Model
{
    public class BalanceResultData
    {
        [DataMember(Name = "amount")] public int Amount { get; set; }
    }
}
