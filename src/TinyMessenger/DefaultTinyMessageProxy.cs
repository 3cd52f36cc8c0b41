/*
 * Single shared proxy that hands each message straight to its subscription, synchronously on the
 * caller's thread, with no filtering or marshalling.
 */
namespace TinyMessenger
{
    public sealed class DefaultTinyMessageProxy : ITinyMessageProxy
    {
        private static readonly DefaultTinyMessageProxy _Instance = new DefaultTinyMessageProxy();

        private DefaultTinyMessageProxy()
        {
        }

        public static DefaultTinyMessageProxy Instance
        {
            get { return _Instance; }
        }

        public void Deliver(ITinyMessage message, ITinyMessageSubscription subscription)
        {
            subscription.Deliver(message);
        }
    }
}
