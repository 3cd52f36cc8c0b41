/*
 * Message carrying a pause flag; Sender is never assigned and stays null.
 */
using TinyMessenger;
using UnityEngine;

public class UserPauseMessage : ITinyMessage {
    public object Sender { get; private set; }
    public bool pause;

    public UserPauseMessage(bool p) {
        pause = p;
    }
}
