/*
 * Tests, inside the test process, the message hub and the language manager: disposing a
 * subscription token ends delivery, an exception thrown by one subscriber reaches neither the
 * publisher nor the other subscribers, and lookup by key returns the text for the current
 * language.
 */
using System;
using System.Collections.Generic;
using TinyMessenger;
using UnityEngine;
using Xunit;

public class MessengerAndLanguageTests
{
    [Fact]
    public void DisposedTokenStopsDelivery()
    {
        TinyMessengerHub hub = new TinyMessengerHub();
        int delivered = 0;
        TinyMessageSubscriptionToken token = hub.Subscribe<UserPauseMessage>(message => delivered++);

        hub.Publish(new UserPauseMessage(true));
        token.Dispose();
        hub.Publish(new UserPauseMessage(false));

        Assert.Equal(1, delivered);
    }

    [Fact]
    public void ThrowingSubscriberStopsNeitherPublisherNorOthers()
    {
        TinyMessengerHub hub = new TinyMessengerHub();
        List<LanguageMgr.LanguageType> seen = new List<LanguageMgr.LanguageType>();
        hub.Subscribe<ChangeLanguageMsg>(message => { throw new InvalidOperationException(); });
        hub.Subscribe<ChangeLanguageMsg>(message => seen.Add(message.languageType));

        hub.Publish(new ChangeLanguageMsg(LanguageMgr.LanguageType.Chinese));

        // Assert.Single returns the one element, so the second subscriber got exactly one message,
        // carrying Chinese.
        Assert.Equal(LanguageMgr.LanguageType.Chinese, Assert.Single(seen));
    }

    [Fact]
    public void TextByKeyFollowsCurrentLanguage()
    {
        LanguageMgr manager = new GameObject("languageMgr").AddComponent<LanguageMgr>();
        // One string per language: the asserts below expect Chinese to pick the first and English
        // the second.
        manager.languageData = new List<LanguageData> { new LanguageData { key = "Exit", data = new[] { "退出", "Exit" } } };

        manager.curType = LanguageMgr.LanguageType.Chinese;
        Assert.Equal("退出", manager.GetTextByKey("Exit"));
        manager.curType = LanguageMgr.LanguageType.English;
        Assert.Equal("Exit", manager.GetTextByKey("Exit"));
        // An unknown key gives this fixed text rather than null or an exception.
        Assert.Equal("tip not found", manager.GetTextByKey("NoSuchKey"));
    }
}
