/*
 * Error handler that ignores every subscriber exception and does nothing with it.
 */
using System;

namespace TinyMessenger
{
    public class DefaultSubscriberErrorHandler : ISubscriberErrorHandler
    {
        public void Handle(ITinyMessage message, Exception exception)
        {
        }
    }
}
