/*
 * Keeps one lock-guarded list of subscriptions: Subscribe appends an entry with a new token,
 * Unsubscribe drops entries by token, and Publish copies the matching entries under the lock and
 * delivers outside it. Handlers therefore run without holding the lock, and a subscribe or
 * unsubscribe made during delivery affects only later publishes. The message's runtime type
 * decides its receivers at publish time, not the TMessage the caller names.
 */
using System;
using System.Collections.Generic;

namespace TinyMessenger
{
    /// <summary>
    /// Delivers each published message to the subscribers of its type, in the order they
    /// subscribed, through DefaultTinyMessageProxy. A subscriber's exception goes to the error
    /// handler and the other subscribers still get the message.
    /// </summary>
    public sealed class TinyMessengerHub : ITinyMessengerHub
    {
        private readonly object _SubscriptionsPadlock = new object();
        private readonly List<ITinyMessageSubscription> _Subscriptions = new List<ITinyMessageSubscription>();
        private readonly ISubscriberErrorHandler _SubscriberErrorHandler = new DefaultSubscriberErrorHandler();

        /// <summary>
        /// Holds the delegate by a strong reference, so its target stays reachable while the
        /// subscription is in the list.
        /// </summary>
        private class StrongTinyMessageSubscription<TMessage> : ITinyMessageSubscription where TMessage : class, ITinyMessage
        {
            private readonly Action<TMessage> _DeliveryAction;

            public StrongTinyMessageSubscription(TinyMessageSubscriptionToken subscriptionToken, Action<TMessage> deliveryAction)
            {
                this.SubscriptionToken = subscriptionToken;
                this._DeliveryAction = deliveryAction;
            }

            public TinyMessageSubscriptionToken SubscriptionToken { get; private set; }

            public bool ShouldAttemptDelivery(ITinyMessage message)
            {
                // A runtime type test, so a subscriber to a base type or interface also receives
                // derived messages.
                return message is TMessage;
            }

            public void Deliver(ITinyMessage message)
            {
                this._DeliveryAction((TMessage)message);
            }
        }

        public TinyMessageSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : class, ITinyMessage
        {
            if (deliveryAction == null)
                throw new ArgumentNullException("deliveryAction");

            // The token records this hub and the message type; a new one is made per call, so
            // subscribing the same action twice gives two entries.
            TinyMessageSubscriptionToken token = new TinyMessageSubscriptionToken(this, typeof(TMessage));
            lock (_SubscriptionsPadlock)
            {
                _Subscriptions.Add(new StrongTinyMessageSubscription<TMessage>(token, deliveryAction));
            }
            return token;
        }

        public void Unsubscribe<TMessage>(TinyMessageSubscriptionToken subscriptionToken) where TMessage : class, ITinyMessage
        {
            lock (_SubscriptionsPadlock)
            {
                // Only the token decides what is removed; the TMessage argument plays no part, and
                // a token that is not in the list removes nothing.
                _Subscriptions.RemoveAll(sub => sub.SubscriptionToken == subscriptionToken);
            }
        }

        public void Publish<TMessage>(TMessage message) where TMessage : class, ITinyMessage
        {
            if (message == null)
                throw new ArgumentNullException("message");

            List<ITinyMessageSubscription> subscriptions;
            lock (_SubscriptionsPadlock)
            {
                subscriptions = _Subscriptions.FindAll(sub => sub.ShouldAttemptDelivery(message));
            }

            foreach (ITinyMessageSubscription subscription in subscriptions)
            {
                try
                {
                    DefaultTinyMessageProxy.Instance.Deliver(message, subscription);
                }
                catch (Exception exception)
                {
                    _SubscriberErrorHandler.Handle(message, exception);
                }
            }
        }
    }
}
