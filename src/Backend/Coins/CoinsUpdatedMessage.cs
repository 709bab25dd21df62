/*
 * Carries the wallet balance just stored by CoinsManager to the subscribers of its UI-thread
 * messages.
 */
namespace Sydenor.Backend.Coins
{
    public class CoinsUpdatedMessage
    {
        public int NewAmount { get; private set; }
        
        public CoinsUpdatedMessage(int newAmount)
        {
            NewAmount = newAmount;
        }
    }
}
