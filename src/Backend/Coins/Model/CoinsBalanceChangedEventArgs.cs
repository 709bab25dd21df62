/*
 * Event data for BalanceChanged, carrying the balance fetched during a refresh.
 */
using System;

namespace Sydenor.Backend.Coins.Model
{
    public class CoinsBalanceChangedEventArgs : EventArgs
    {
        public int NewBalance { get; }
        
        public CoinsBalanceChangedEventArgs(int newBalance)
        {
            NewBalance = newBalance;
        }
    }
}
