namespace Sydenor.Backend.Http.DeepLink.Receiver
{
    /// <summary>
    /// Could be used to create platform dependent <see cref="IDeepLinkReceiver"/>.
    /// </summary>
    public static class DeepLinkReceiverFactory
    {
        /// <summary>
        /// Always returns the Windows receiver, so BasicDeepLinkReceiver is never built here.
        /// </summary>
        public static IDeepLinkReceiver CreateReceiver()
        {
            return new WindowsDeepLinkReceiver();
        }
    }
}
