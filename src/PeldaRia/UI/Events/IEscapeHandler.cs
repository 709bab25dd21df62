/*
 * Escape handling contract: a blocking flag and an OnEscape callback.
 */
namespace PeldaRia.UI.Events
{
    public interface IEscapeHandler
    {
        bool BlockEscape { get; }

        void OnEscape();
    }
}
