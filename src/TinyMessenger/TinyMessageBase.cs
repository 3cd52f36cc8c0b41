/*
 * Base message types that hold their sender only through a weak reference, so a stored message
 * does not keep the sender alive; Sender becomes null once the sender is collected. The generic
 * variant adds a content payload, and the cancellable variant also requires a cancel action.
 */
using System;

namespace TinyMessenger
{
    public abstract class TinyMessageBase : ITinyMessage
    {
        private WeakReference _Sender;

        public TinyMessageBase(object sender)
        {
            // A null sender is refused here, so a null Sender later means the sender was
            // collected.
            if (sender == null)
                throw new ArgumentNullException("sender");

            this._Sender = new WeakReference(sender);
        }

        public object Sender
        {
            get { return (this._Sender != null) ? this._Sender.Target : null; }
        }
    }

    public class GenericTinyMessage<TContent> : TinyMessageBase
    {
        public GenericTinyMessage(object sender, TContent content)
            : base(sender)
        {
            this.Content = content;
        }

        public TContent Content { get; protected set; }
    }

    public class CancellableGenericTinyMessage<TContent> : TinyMessageBase
    {
        public CancellableGenericTinyMessage(object sender, TContent content, Action cancelAction)
            : base(sender)
        {
            if (cancelAction == null)
                throw new ArgumentNullException("cancelAction");

            this.Content = content;
            this.Cancel = cancelAction;
        }

        public Action Cancel { get; protected set; }

        public TContent Content { get; protected set; }
    }
}
