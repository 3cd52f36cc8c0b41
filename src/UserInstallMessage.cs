/*
 * Message with no payload; Sender is never assigned, so it stays null.
 */
using TinyMessenger;
using UnityEngine;

public class UserInstallMessage : ITinyMessage {
    public object Sender { get; private set; }

    public UserInstallMessage() {
    }
}
