/*
 * Checks the web service and the social popup against a local GameServer. The server's address
 * goes in through an environment variable before any scene object exists. Tests start the web
 * service and wait with RunUntil for its first pull, redeem codes through the social popup's
 * state, and then read currencies, popup texts and the analytics log. Dispose tears down the base
 * scene first and the server after it.
 */
using System;
using CIG.Extensions;
using Server;
using UnityEngine;
using Xunit;

public class SocialPopupTests : SceneTest
{
    private readonly GameServer _server = new GameServer();
    private readonly PopupScene _popups;
    private readonly CIGGameState _gameState;
    private CIGWebService _webService;
    private int _pulls;

    public SocialPopupTests()
    {
        // Set before the scene and service are created, so the service finds the address when it
        // starts.
        Environment.SetEnvironmentVariable("WEB_SERVICE_URL", _server.Url);
        _popups = new PopupScene();
        _gameState = new GameObject("Game State").AddComponent<CIGGameState>();
    }

    public override void Dispose()
    {
        base.Dispose();
        _server.Dispose();
    }

    /// <summary>
    /// Counts pull completions and waits for the first pull, for up to five seconds.
    /// </summary>
    private void StartWebService()
    {
        _webService = new GameObject("Web Service").AddComponent<CIGWebService>();
        _webService.PullRequestCompleted += () => _pulls++;
        RunUntil(() => _webService.HasPulled);
    }

    private SocialPopupState OpenSocial() { return _popups.popups.FSM.SwitchState<SocialPopupState>(); }

    /// <summary>
    /// The redeem button is disabled while the request is out. The wait ends when the popup closes
    /// to show a result or when the button comes back on.
    /// </summary>
    private void Redeem(string code)
    {
        SocialPopupState social = OpenSocial();
        Assert.True(_popups.socialView.RedeemButton.enabled);
        social.RedeemCode(code);
        Assert.False(_popups.socialView.RedeemButton.enabled);
        RunUntil(() => !_popups.socialView.gameObject.activeSelf || _popups.socialView.RedeemButton.enabled);
    }

    [Fact]
    public void ThePullBringsTheUserKeyAndTheServersProperties()
    {
        // A null user sets a property for all users. "broken" is neither a number nor true, so
        // both getters fall back: GetInt to its default of 7 and GetBoolean to false.
        _server.SetProperty(null, "video2_rewards_max", "4");
        _server.SetProperty(null, "is_paying_user", "true");
        _server.SetProperty(null, "broken", "many");
        StartWebService();
        Assert.Equal(6, _webService.UserKey.Length);
        Assert.Equal(1, _pulls);
        Assert.Equal(4, _webService.Properties.GetInt("video2_rewards_max", 2));
        Assert.Equal(7, _webService.Properties.GetInt("broken", 7));
        Assert.Equal(9, _webService.Properties.GetInt("missing", 9));
        Assert.True(_webService.Properties.GetBoolean("is_paying_user", false));
        Assert.False(_webService.Properties.GetBoolean("broken", false));

        string userKey = _webService.UserKey;
        // A per-user value overrides the shared one on the next forced pull, and the user key
        // stays the same.
        _server.SetProperty(userKey, "is_paying_user", "false");
        _webService.ForcePullRequest();
        RunUntil(() => _pulls == 2);
        Assert.Equal(userKey, _webService.UserKey);
        Assert.False(_webService.Properties.GetBoolean("is_paying_user", true));
    }

    [Fact]
    public void TheSocialPopupShowsTheFriendCodeOnceItIsPulled()
    {
        _webService = new GameObject("Web Service").AddComponent<CIGWebService>();
        OpenSocial();
        // "Loading..." shows until the key arrives. Reopening the popup shows the key at once.
        Assert.Equal("Loading...", _popups.friendCode.text);
        RunUntil(() => _webService.UserKey != null);
        Assert.Equal(_webService.UserKey, _popups.friendCode.text);

        _popups.popups.ShowInfoPopup(text: "");
        OpenSocial();
        Assert.Equal(_webService.UserKey, _popups.friendCode.text);
    }

    [Fact]
    public void ASecondLaunchKeepsTheFriendCode()
    {
        StartWebService();
        string friendCode = _webService.UserKey;
        // The second service, started after this one is gone, gets back the same key within the
        // test's saved-data folder.
        UnityEngine.Object.Destroy(_webService.gameObject);
        Host.Frame(0.02f);

        StartWebService();
        Assert.Equal(friendCode, _webService.UserKey);
        OpenSocial();
        Assert.Equal(friendCode, _popups.friendCode.text);
    }

    [Fact]
    public void AGiftCodePaysItsRewardAndShowsIt()
    {
        _server.AddGiftCode("SUMMER", "2 Gold=500 Cash=3", DateTime.UtcNow.AddDays(1));
        StartWebService();
        // The code is matched with spaces trimmed and without regard to case.
        Redeem("  summer ");
        Assert.Equal(500m, _gameState.GetValue("Gold"));
        Assert.Equal(3m, _gameState.GetValue("Cash"));
        Assert.Equal("giftcode_redeemed", CIG.Analytics.Logged[CIG.Analytics.Logged.Count - 1]);
        Assert.IsType<ReceiveRewardPopupState>(_popups.popups.FSM.CurrentState);
        // The reward popup lists the paid currencies, one per line.
        Assert.Equal("500 Gold\n3 Cash", _popups.rewardText.text);

        // The popup opened again takes a second code.
        _server.AddGiftCode("WINTER", "1 Gold=20", DateTime.UtcNow.AddDays(1));
        Redeem("WINTER");
        Assert.Equal(520m, _gameState.GetValue("Gold"));
    }

    [Fact]
    public void EachRefusalShowsItsOwnText()
    {
        _server.AddGiftCode("ONCE", "1 Gold=5", DateTime.UtcNow.AddDays(1));
        _server.AddGiftCode("OLD", "1 Gold=5", DateTime.UtcNow.AddDays(-1));
        // A friend code may be used once. Two users exist, so the friend code belongs to someone
        // else.
        _server.FriendCodeLimit = 1;
        string friend = _server.AddUser();
        _server.AddUser();
        StartWebService();

        Redeem("ONCE");
        Redeem("ONCE");
        Assert.Equal("You have already used this gift code.", _popups.infoText.text);
        Redeem("OLD");
        Assert.Equal("This gift code has expired.", _popups.infoText.text);
        Redeem("NOSUCHCODE");
        Assert.Equal("This code does not exist.", _popups.infoText.text);
        // The player's own key is refused as an unknown code.
        Redeem(_webService.UserKey);
        Assert.Equal("This code does not exist.", _popups.infoText.text);
        Redeem(friend);
        // 5 Gold from the first ONCE plus 50 from the friend code makes 55.
        Assert.Equal(55m, _gameState.GetValue("Gold"));
        Redeem(friend);
        Assert.Equal("You have already used this friend code.", _popups.infoText.text);
        Assert.IsType<InfoPopupState>(_popups.popups.FSM.CurrentState);
    }

    [Fact]
    public void AFriendCodeAtItsLimitIsRefused()
    {
        // A limit of 0 refuses even the first use.
        _server.FriendCodeLimit = 0;
        string friend = _server.AddUser();
        StartWebService();
        Redeem(friend);
        Assert.Equal("This friend code has been used too often.", _popups.infoText.text);
    }

    [Fact]
    public void ARewardOfNothingLeavesThePopupOpenWithInputBack()
    {
        _server.AddGiftCode("EMPTY", "1 Gold=0", DateTime.UtcNow.AddDays(1));
        StartWebService();
        Redeem("EMPTY");
        Assert.True(_popups.socialView.gameObject.activeSelf);
        Assert.True(_popups.socialView.RedeemInputbox.enabled);
        // A zero reward is logged as an error and leaves the popup open with input back.
        Assert.True(Logged(LogType.Error, "Result did not have currencies"));

        // A code of only spaces is not sent, so the button stays enabled.
        OpenSocial().RedeemCode("   ");
        Assert.True(_popups.socialView.RedeemButton.enabled);
    }

    [Fact]
    public void AFailedRequestShowsTheErrorText()
    {
        StartWebService();
        // The server goes away after the first pull, so the redeem request fails.
        _server.Dispose();
        Redeem("SUMMER");
        Assert.Equal("The code could not be checked. Please try again later.", _popups.infoText.text);
        Assert.True(Logged(LogType.Error, "Redeem code error"));
    }

    [Fact]
    public void ALateAnswerLeavesTheClosedPopupsInputAlone()
    {
        StartWebService();
        OpenSocial().RedeemCode("NOSUCHCODE");
        // Switching to the shop before the answer arrives: the answer still opens the info popup
        // but leaves the hidden view's button disabled.
        _popups.popups.FSM.SwitchState<ShopPopupState>();
        RunUntil(() => _popups.popups.FSM.CurrentState is InfoPopupState);
        Assert.False(_popups.socialView.RedeemButton.enabled);
    }

    [Fact]
    public void TheSocialLinksOpenTheirAddresses()
    {
        SocialPopupState social = OpenSocial();
        social.OpenFacebook();
        social.OpenTwitter();
        // The two links are the last two entries recorded by Application.openedURLs, in call
        // order.
        Assert.Equal(new[] { "https://www.facebook.com/ExampleStudio", "https://twitter.com/ExampleStudio" },
            Application.openedURLs.GetRange(Application.openedURLs.Count - 2, 2));
    }
}
