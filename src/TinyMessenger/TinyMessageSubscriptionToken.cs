/*
 * Subscription token that unsubscribes from its hub when it is disposed. It holds the hub only
 * weakly and stores the message type, which Dispose uses through reflection to call the generic
 * Unsubscribe method for that type.
 */
using System;
using System.Reflection;

namespace TinyMessenger
{
    public sealed class TinyMessageSubscriptionToken : IDisposable
    {
        private WeakReference _Hub;

        private Type _MessageType;

        public TinyMessageSubscriptionToken(ITinyMessengerHub hub, Type messageType)
        {
            if (hub == null)
            {
                throw new ArgumentNullException("hub");
            }

            // Only types that implement ITinyMessage are accepted, because Dispose builds
            // Unsubscribe<T> from this type.
            if (typeof(ITinyMessage).IsAssignableFrom(messageType) == false)
            {
                throw new ArgumentOutOfRangeException("messageType");
            }

            this._Hub = new WeakReference(hub);
            this._MessageType = messageType;
        }

        public void Dispose()
        {
            // If the hub has already been collected, disposing does nothing beyond suppressing
            // finalization.
            if (this._Hub.IsAlive == true)
            {
                ITinyMessengerHub hub = this._Hub.Target as ITinyMessengerHub;

                if (hub != null)
                {
                    MethodInfo method = typeof(ITinyMessengerHub).GetMethod("Unsubscribe", new Type[] { typeof(TinyMessageSubscriptionToken) });
                    method = method.MakeGenericMethod(new Type[] { this._MessageType });
                    method.Invoke(hub, new object[] { this });
                }
            }
            GC.SuppressFinalize(this);
        }
    }
}
