/*
 * Popup state for the social screen: it shows the player's friend code, opens two social pages and
 * redeems entered codes through the web service. If no key is known on entry, it shows a loading
 * text, subscribes UpdateView to the pull-request event and forces a pull, and Leave unsubscribes.
 * Redeeming runs as a coroutine that locks the input, sends the code, and turns the reply into a
 * localized message or a currency reward shown after the popup closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using IXBERO.Core;
using LanvoRix;

using PopupUlt;

using Object = UnityEngine.Object;

public class SocialPopupState : PopupBaseState {
    public SocialPopupState() {}

    public override void Enter(State oldState) {
        base.Enter(oldState);
        // A key counts as present only when it is non-null and non-empty.
        if (SingletonMonobehaviour<CIGWebService>.IsAvailable && SingletonMonobehaviour<CIGWebService>.Instance.UserKey != null
            && SingletonMonobehaviour<CIGWebService>.Instance.UserKey.Length > 0) {
            ((SocialPopupView)View).SetFriendCode(SingletonMonobehaviour<CIGWebService>.Instance.UserKey);
        } else {
            ((SocialPopupView)View).SetFriendCode(Localization.Get("social_loading"));
            // The handler is added on every entry that lacks a key and removed when the popup is left.
            if (SingletonMonobehaviour<CIGWebService>.Instance != null) {
                SingletonMonobehaviour<CIGWebService>.Instance.PullRequestCompleted += UpdateView;
                SingletonMonobehaviour<CIGWebService>.Instance.ForcePullRequest();
            }
        }
    }

    public override void Leave(State newState) {
        base.Leave(newState);
        if (SingletonMonobehaviour<CIGWebService>.Instance != null) {
            // Removing the handler here stops it from writing to the view after the popup is left,
            // and removing a handler that was never added is harmless in C#.
            SingletonMonobehaviour<CIGWebService>.Instance.PullRequestCompleted -= UpdateView;
        }
    }

    /// <summary>
    /// UpdateView only replaces the loading text once a non-empty key has arrived, so a pull that
    /// yields no key leaves the text unchanged.
    /// </summary>
    void UpdateView() {
        if(SingletonMonobehaviour<CIGWebService>.Instance != null
            && SingletonMonobehaviour<CIGWebService>.Instance.UserKey != null
            && SingletonMonobehaviour<CIGWebService>.Instance.UserKey.Length > 0) {
            ((SocialPopupView)View).SetFriendCode(SingletonMonobehaviour<CIGWebService>.Instance.UserKey);
        }
    }

    public void OpenFacebook() {
        Application.OpenURL("https://www.facebook.com/ExampleStudio");
    }

    public void OpenTwitter() {
        Application.OpenURL("https://twitter.com/ExampleStudio");
    }

    public void RedeemCode(string code) {
        if (!SingletonMonobehaviour<CIGWebService>.IsAvailable) {
            Debug.LogWarning("Cannot redeem code: null web service");
            return;
        }
        // Trimming makes whitespace-only input such as "   " empty, so it starts no request.
        code = code.Trim();
        if (code.Length > 0) {
            StartCoroutine(RedeemRoutine(code));
        }
    }

    void DisableInput() {
        ((SocialPopupView)View).RedeemInputbox.enabled = false;
        ((SocialPopupView)View).RedeemButton.enabled = false;
    }

    void EnableInput() {
        // _isInState keeps the controls from turning back on after the reply handler has already
        // closed the popup.
        if (_isInState) {
            ((SocialPopupView)View).RedeemInputbox.enabled = true;
            ((SocialPopupView)View).RedeemButton.enabled = true;
        }
    }

    void CloseWithPopup(string text) {
        // The info popup is shown from the close callback, so it appears after this popup has
        // closed.
        ClosePopup(() => {
            SingletonMonobehaviour<PopupManager>.Instance.ShowInfoPopup(text: text);
        });
    }

    void CloseWithRewardPopup(Currencies reward) {
        ClosePopup(() => {
            SingletonMonobehaviour<PopupManager>.Instance.ShowReceiveRewardPopup(reward);
        });
    }

    IEnumerator RedeemRoutine(string code) {
        DisableInput();
        var webServices = SingletonMonobehaviour<CIGWebService>.Instance;
        // The request is built through the factory, and the response callback runs when it
        // finishes; a non-empty error is handled before the reply text is read.
        yield return webServices.WWWWithoutTimeout(new Func<WWW>(() => {
            return webServices.RedeemCode(code);
        }), new Action<CIGWebService.WWWResponse>(response => {
            if (response.Error != null && response.Error.Length > 0) {
                Debug.LogError("Redeem code error: " + response.Error);
                CloseWithPopup(Localization.Get("social_code_error"));
            } else {
                var text = response.Text;
                if (text == "FRIENDCODE_ALREADY_USED") {
                    CloseWithPopup(Localization.Get("social_code_already_used_friendcode"));
                } else if (text == "FRIENDCODE_LIMIT_REACHED") {
                    CloseWithPopup(Localization.Get("social_code_maximum_reached"));
                } else if (text == "GIFTCODE_ALREADY_USED") {
                    CloseWithPopup(Localization.Get("social_code_already_used_giftcode"));
                } else if (text == "GIFTCODE_EXPIRED") {
                    CloseWithPopup(Localization.Get("social_code_expired"));
                } else if (text == "UNKNOWN_CODE") {
                    CloseWithPopup(Localization.Get("social_code_unknown"));
                } else {
                    int resultVersion;
                    // Any reply that matches no known status string is parsed as a currency
                    // payload, and the parsed version is not used here.
                    Currencies currencies = CIGWebService.ParseCurrencies(text, out resultVersion);
                    // An empty parse only logs an error and leaves the popup open, so the input
                    // re-enabled below allows another try.
                    if (currencies.IsEmpty()) {
                        Debug.LogError("Result did not have currencies: '" + text + "'");
                    } else {
                        SingletonMonobehaviour<CIGGameState>.Instance.EarnCurrencies(currencies);
                        CIG.Analytics.LogEvent("giftcode_redeemed");
                        CloseWithRewardPopup(currencies);
                    }
                }
            }
            EnableInput();
        }));
    }
}
