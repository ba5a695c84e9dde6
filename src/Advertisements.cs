/*
 * Shows a banner and rewarded videos through Unity Ads to users who have not bought the game.
 * Updater either starts a coroutine that polls every half second until the banner placement is
 * ready and then shows it, or hides the banner for buyers. ShowVideoForReward subscribes GetReward
 * to OnVideoWatched and calls ShowRewardedAd, which raises a screen blocker while the video plays.
 * HandleShowResult lowers the blocker, calls the subscribers only on a finished view, and then
 * clears them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Monetization;

public class Advertisements : MonoBehaviour {
    private const string gameId = "YOUR_GAME_ID";
    public string bannerPlacement = "P2R_Banners";
    /// <summary>
    /// Assigned in Start, so it is null until this component has started.
    /// </summary>
    public static Advertisements Instance;

    /// <summary>
    /// Reward subscribers for the next rewarded show. They are cleared after every result, and
    /// when no video is ready, so each subscription lasts one show.
    /// </summary>
    public static System.Action OnVideoWatched;

    void Start() {
        Instance = this;
        Monetization.Initialize(gameId, false);
        Advertisement.Initialize(gameId, false);
    }

    private bool show = false;
    public void Updater() {
        if (!UserData.User.HasPurchasedTheGame) {
            StartCoroutine(ShowBannerWhenReady());
        }
        if (UserData.User.HasPurchasedTheGame) {
            Advertisement.Banner.Hide(true);
        }
        // NoAdCoins is active only for users who bought the game.
        ScreenManager.Instance.NoAdCoins.SetActive(UserData.User.HasPurchasedTheGame);
    }
    IEnumerator ShowBannerWhenReady() {
        // Waits until the end of the frame before the first readiness check.
        yield return new WaitForEndOfFrame();
        while (!Advertisement.IsReady(bannerPlacement)) {
            yield return new WaitForSeconds(0.5f);
        }
        show = true;
        Advertisement.Banner.Show(bannerPlacement);
    }

    public void ShowRewardedAd() {
        // The blocker goes up before the readiness check, and both branches take it down again:
        // this one directly, the other through HandleShowResult.
        ScreenManager.Instance.blocker.SetActive(true);
        if (Advertisement.IsReady("rewardedVideo")) {
            var options = new ShowOptions { resultCallback = HandleShowResult };
            Advertisement.Show("rewardedVideo", options);
        }
        else {
            ScreenManager.Instance.blocker.SetActive(false);
            // With no video ready, subscribers are dropped without being called, so no reward is
            // given.
            OnVideoWatched = null;
        }
    }

    void HandleShowResult(ShowResult result) {
        ScreenManager.Instance.blocker.SetActive(false);
        switch (result) {
            case ShowResult.Finished:
                // Only a finished view pays out, for example 100 Gold and 2 Diamond via GetReward.
                OnVideoWatched?.Invoke();
                break;
            case ShowResult.Skipped:
                break;
            case ShowResult.Failed:
                break;
        }
        OnVideoWatched = null;
    }

    public void ShowVideoForReward() {
        // Subscribes before showing because ShowRewardedAd may clear the handlers right away.
        OnVideoWatched += GetReward;
        ShowRewardedAd();
    }
    private void GetReward() {
        UserData.User.AddCurrency(UserData.CurrencyTypes.Gold, 100);
        UserData.User.AddCurrency(UserData.CurrencyTypes.Diamond, 2);
    }
}
