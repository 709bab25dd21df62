/*
 * Reads and refreshes a coin balance. Charging a part or a preset returns a balance and Exception
 * tuple instead of throwing by signature.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Coins
{
    public interface ICoinsManager
    {
        int GetBalance();

        Task<int> RefreshBalanceAsync(CancellationToken ct = default);

        Task<(int balance, Exception exception)> ChargePartAsync(string id);

        Task<(int balance, Exception exception)> ChargePresetAsync(string id);
    }
}
