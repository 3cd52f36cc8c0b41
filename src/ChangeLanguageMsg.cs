/*
 * Message carrying the selected language type; Sender is never assigned here, so it stays null.
 */
using TinyMessenger;
using UnityEngine;

public class ChangeLanguageMsg : ITinyMessage {
    public object Sender { get; private set; }

    public LanguageMgr.LanguageType languageType;

    public ChangeLanguageMsg(LanguageMgr.LanguageType lType) {
        this.languageType = lType;
    }
}
