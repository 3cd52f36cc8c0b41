/*
 * Declares the contracts of a typed publish/subscribe hub: a subscription carries a token and
 * decides for each message whether it wants it, a proxy carries out each delivery, and an error
 * handler receives what a subscriber throws.
 */
using System;

namespace TinyMessenger
{
    public interface ITinyMessage
    {
        object Sender { get; }
    }

    public interface ITinyMessageSubscription
    {
        TinyMessageSubscriptionToken SubscriptionToken { get; }

        /// <summary>
        /// TinyMessengerHub passes a message on only to subscriptions that return true here.
        /// </summary>
        bool ShouldAttemptDelivery(ITinyMessage message);

        void Deliver(ITinyMessage message);
    }

    public interface ITinyMessageProxy
    {
        void Deliver(ITinyMessage message, ITinyMessageSubscription subscription);
    }

    public interface ISubscriberErrorHandler
    {
        void Handle(ITinyMessage message, Exception exception);
    }

    public interface ITinyMessengerHub
    {
        TinyMessageSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : class, ITinyMessage;

        void Unsubscribe<TMessage>(TinyMessageSubscriptionToken subscriptionToken) where TMessage : class, ITinyMessage;

        void Publish<TMessage>(TMessage message) where TMessage : class, ITinyMessage;
    }
}
