/*
 * Empty message type that carries no data and signals only by its type.
 */
namespace Sydenor.Translation
{
    public class TranslationsUpdateFinishedMessage
    {
        public TranslationsUpdateFinishedMessage()
        {
        }
    }
}
