/*
 * Exception for a failed subscription. Its message reads "Unable to add subscription for",
 * followed by the message type, a colon and the reason, and it can wrap an inner exception.
 */
using System;

namespace TinyMessenger
{
    public class TinyMessengerSubscriptionException : Exception
    {
        private const string ERROR_TEXT = "Unable to add subscription for {0} : {1}";

        public TinyMessengerSubscriptionException(Type messageType, string reason)
            : base(string.Format(ERROR_TEXT, messageType, reason))
        {
        }

        public TinyMessengerSubscriptionException(Type messageType, string reason, Exception innerException)
            : base(string.Format(ERROR_TEXT, messageType, reason), innerException)
        {
        }
    }
}
