using Caliburn.Micro;

namespace Sydenor
{
    /// <summary>
    /// One part of the app's set-up, added to the bootstrapper: Configure registers its services,
    /// Start runs once every part is registered, and Quitting runs when the app quits.
    /// </summary>
    public abstract class ContainerConfigurerBase
    {
        public virtual void Configure(SimpleContainer container)
        {
        }

        public virtual void Start(SimpleContainer container)
        {
        }

        public virtual void Quitting(SimpleContainer container)
        {
        }
    }
}
