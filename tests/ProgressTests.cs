/*
 * Exercises the game's progress features end to end through a scripted Host: daily challenges, the
 * coin shop and ad removal, ten-match offers, rewarded videos, Facebook login, achievements, sound
 * settings, notices and the built-in self-checks. Each test starts the game in the menu and drives
 * it with named taps, races and timed runs. It then asserts on UserData balances, PlayerPrefs
 * entries and ScreenManager widgets. Tests that start again with the same profile check that state
 * was kept in PlayerPrefs. Logged swaps Console.Out so a test can assert on text the game prints.
 */
using System;
using System.IO;
using System.Linq;
using Facebook.Unity;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Xunit;
using Type = Challenges.Challenge.Type;

/// <summary>Challenges, shop, videos, Facebook, achievements, sound, notices and the self-checks.</summary>
public class ProgressTests
{
    /// <summary>What the game logs while the action runs.</summary>
    static string Logged(Action action)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            // Restoring the previous writer in finally means a throwing action still hands the
            // console back; otherwise later tests would keep writing into this buffer.
            Console.SetOut(console);
        }
        return output.ToString();
    }

    [Fact]
    public void DailyChallengesAdvanceAndPayWhenBothAreDoneAndRollOverAfterADay()
    {
        string profile = Play.NewProfile();
        var host = Play.StartInMenu(profile);
        // The two generated challenges come from separate pools: the first from the race types
        // listed below, the second from outside that list.
        var first = JsonUtility.FromJson<Challenges.Challenge>(PlayerPrefs.GetString("challenge0"));
        var second = JsonUtility.FromJson<Challenges.Challenge>(PlayerPrefs.GetString("challenge1"));
        var firstPool = new[] { Type.WinXOnlineRaces, Type.CompleteXOnlineRaces, Type.CompleteXQuickRaces, Type.WinXRacesWithYCar };
        Assert.Contains(first.ChallengeType, firstPool);
        Assert.DoesNotContain(second.ChallengeType, firstPool);

        // Both challenges are replaced with known ones and reloaded so the percentages below are
        // predictable: two quick races, and one minute of play.
        PlayerPrefs.SetString("challenge0", JsonUtility.ToJson(new Challenges.Challenge(Type.CompleteXQuickRaces, 2)));
        PlayerPrefs.SetString("challenge1", JsonUtility.ToJson(new Challenges.Challenge(Type.PlayGameForXMinutes, 1)));
        Manager.Instance._Challenges.Load();
        Assert.Equal("COMPLETE 2 QUICK RACES", Play.Text("Challenge0"));
        host.Do("tap QuickRace");
        Play.Race(host, lazy: true);
        // One of two quick races done gives 50 percent, written with the sign in front.
        Assert.Equal("%50", Play.Text("Challenge0Percent"));
        host.Do("tap Collect");
        // Running 61 seconds passes the one-minute target of the second challenge.
        host.Run(61);
        Assert.Equal("%100", Play.Text("Challenge1Percent"));
        // Balances are read before the last race, and the check below is a lower bound because the
        // race payout is added on top of the challenge reward.
        int coins = Play.Amount(UserData.CurrencyTypes.Gold), gems = Play.Amount(UserData.CurrencyTypes.Diamond);
        host.Do("tap QuickRace");
        Play.Race(host, lazy: true);
        // The second quick race completes both challenges. That shows the notice, counts two
        // challenges, and adds at least 200 coins and 20 gems.
        Assert.Equal("A GREAT JOB", ScreenManager.Instance.NotificationHeaderText.text);
        Assert.Equal(2, Play.Amount(UserData.CurrencyTypes.Challenge));
        Assert.True(Play.Amount(UserData.CurrencyTypes.Gold) >= coins + 200 && Play.Amount(UserData.CurrencyTypes.Diamond) >= gems + 20);

        // Backdating the stored date by 25 hours, more than a day, makes the next start roll the
        // challenges over.
        PlayerPrefs.SetString("challengedate", DateTime.Now.AddHours(-25).ToString());
        host = Play.Start(profile);
        host.Run(1.5f);
        // The rollover counts one day, stores a fresh date within the last minute and starts the
        // first challenge again from zero.
        Assert.Equal(1, Play.Amount(UserData.CurrencyTypes.DaysAfter));
        Assert.True(DateTime.Parse(PlayerPrefs.GetString("challengedate")) > DateTime.Now.AddMinutes(-1));
        Assert.Equal("%0", Play.Text("Challenge0Percent"));
        // Any error the engine recorded during the run fails the test.
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ShopListsThePacksAndOnlyAPaidPurchaseGrantsIt()
    {
        var host = Play.StartInMenu();
        host.Do("tap ShopCoins");
        Assert.Equal("COIN SHOP", ScreenManager.Instance.ShopHeader.text);
        // Inactive children of ShopHolder are skipped, so only packs on display are counted.
        var shown = Enumerable.Range(0, ScreenManager.Instance.ShopHolder.childCount).Select(ScreenManager.Instance.ShopHolder.GetChild).Where(t => t.gameObject.activeSelf).ToList();
        Assert.Equal(5, shown.Count);
        Assert.All(shown, t => Assert.Equal("not available", t.Find("button/Price").GetComponent<UnityEngine.UI.Text>().text));

        int coins = Play.Amount(UserData.CurrencyTypes.Gold);
        // Without an armed payment the tap grants nothing. PayNextPurchaseForTest arms one, and
        // the next tap then grants the 3100 coins.
        host.Do("tap p2r3100coins/button");
        Assert.Equal(coins, Play.Amount(UserData.CurrencyTypes.Gold));
        UnityPurchasing.PayNextPurchaseForTest();
        host.Do("tap p2r3100coins/button");
        Assert.Equal(coins + 3100, Play.Amount(UserData.CurrencyTypes.Gold));

        Assert.True(Advertisement.Banner.isShowing);
        // Paying for ad removal sets HasPurchasedTheGame, hides the banner and the remove-ads
        // button, and shows the no-ad coins element.
        UnityPurchasing.PayNextPurchaseForTest();
        host.Do("tap RemoveAds");
        Assert.True(UserData.User.HasPurchasedTheGame);
        Assert.False(Advertisement.Banner.isShowing);
        Assert.False(ScreenManager.Instance.RemoveAdsAnimator.gameObject.activeSelf);
        Assert.True(ScreenManager.Instance.NoAdCoins.activeSelf);
    }

    [Fact]
    public void TenMatchOffersRotateAndTheRemoveAdsPromptShowsEveryThirdRace()
    {
        var host = Play.StartInMenu();
        Assert.Equal(0, UserData.CurrentRaces);
        var records = UserData.User._Records;
        // Offer sets the completed-race count, starts CheckTenMatch as a coroutine, runs one frame
        // and returns whatever notice header that leaves.
        string Offer(int completed)
        {
            records.CompletedAll = completed;
            Manager.Instance.StartCoroutine(UserData.User.CheckTenMatch(false));
            host.Frame();
            return ScreenManager.Instance.NotificationHeaderText.text;
        }
        // Races 29 and 30 chained by RaceAgain: each check waits for the menu and reads its own race.
        ScreenManager.Instance.PanelMenu.Open(false);
        Offer(29);
        ScreenManager.Instance.PanelMenu.Open(true);
        // Thirty races bring the coin offer and, with it, the remove-ads prompt.
        Assert.Equal("COIN SPECIAL", Offer(30));
        Assert.Equal("Appear", ScreenManager.Instance.RemoveAdsAnimator.lastTrigger);
        int coins = Play.Amount(UserData.CurrencyTypes.Gold), gems = Play.Amount(UserData.CurrencyTypes.Diamond);
        host.Do("tap NotifOk");
        // Accepting the coin special pays nothing at once.
        Assert.Equal(coins, Play.Amount(UserData.CurrencyTypes.Gold));
        // The remove-ads prompt leaves again within eight seconds.
        host.Run(8);
        Assert.Equal("Disappear", ScreenManager.Instance.RemoveAdsAnimator.lastTrigger);
        Assert.Equal("GEM SPECIAL", Offer(40));
        host.Do("tap NotifClose");
        // Offers at 30, 40, 50 and 60 go coin, gem, video, coin: three offers rotating every ten
        // races.
        Assert.Equal("VIDEO DEAL", Offer(50));
        host.Do("tap NotifOk");
        // The video deal is the first paying offer here, adding 250 coins and 2 gems to the
        // balances read after the coin special.
        Assert.Equal((coins + 250, gems + 2), (Play.Amount(UserData.CurrencyTypes.Gold), Play.Amount(UserData.CurrencyTypes.Diamond)));
        Assert.Equal("COIN SPECIAL", Offer(60));
    }

    [Fact]
    public void RewardedVideosPayAndBoostTheWonPayoutByAQuarter()
    {
        var host = Play.StartInMenu();
        int coins = Play.Amount(UserData.CurrencyTypes.Gold), gems = Play.Amount(UserData.CurrencyTypes.Diamond);
        // The free video pays 100 coins and 2 gems and leaves the input blocker off afterwards.
        host.Do("tap FreeVideo");
        Assert.Equal((coins + 100, gems + 2), (Play.Amount(UserData.CurrencyTypes.Gold), Play.Amount(UserData.CurrencyTypes.Diamond)));
        Assert.False(ScreenManager.Instance.blocker.activeSelf);

        // Tune(7) comes before every race these tests expect to win.
        Play.Tune(7);
        host.Do("tap QuickRace");
        Play.Race(host);
        host.Do("tap PayoutVideo");
        // The payout video button hides once used.
        Assert.False(ScreenManager.Instance.PayoutButton.activeSelf);
        host.Run(1);
        // A won level-1 quick race pays 500 coins (see RaceCosts in RulesTests), and the video
        // adds a quarter: 500 × 1.25 = 625.
        Assert.Equal("625 COINS", Play.Text("Payout"));
        host.Do("tap Collect");
        Assert.Equal(coins + 100 + 625, Play.Amount(UserData.CurrencyTypes.Gold));
    }

    [Fact]
    public void FacebookLoginLocksTheUsernameToTheAccountNameAndLogoutFreesIt()
    {
        var host = Play.StartInMenu();
        host.Do("tap FacebookLogin");
        // The first tap leaves the user logged out; only the second logs in.
        Assert.False(FB.IsLoggedIn);
        host.Do("tap FacebookLogin");
        Assert.True(FB.IsLoggedIn);
        // While logged in, the username field shows the account name and cannot be edited. Logging
        // out makes it editable and swaps the login and logout buttons back.
        Assert.Equal(FB.LocalAccountName, ScreenManager.Instance.UsernameInput.text);
        Assert.False(ScreenManager.Instance.UsernameInput.interactable);
        host.Do("tap FacebookLogout");
        Assert.True(ScreenManager.Instance.UsernameInput.interactable);
        Assert.True(ScreenManager.Instance.facebookLogin.gameObject.activeSelf);
        Assert.False(ScreenManager.Instance.facebookLogout.gameObject.activeSelf);
    }

    [Fact]
    public void AchievementsAreCountedSavedAcrossARestartAndShown()
    {
        string profile = Play.NewProfile();
        var host = Play.StartInMenu(profile);
        // The service keeps what earlier tests reported in this process.
        PlayGamesPlatform.Instance.Achievements.Clear();
        Play.Tune(7);
        int won = UserData.User._Records.Won;
        host.Do("tap QuickRace");
        Play.Race(host);
        Assert.Equal(won + 1, UserData.User._Records.Won);
        // One win goes to the races-won leaderboard and unlocks the first-race achievement but not
        // the online one.
        Assert.Equal(won + 1, PlayGamesPlatform.Instance.Scores["LEADERBOARD_ID_RACES_WON"]);
        Assert.Contains("ACHIEVEMENT_ID_WIN_1ST_RACE", PlayGamesPlatform.Instance.Achievements.Keys);
        Assert.DoesNotContain("ACHIEVEMENT_ID_WIN_1ST_ONLINE_RACE", PlayGamesPlatform.Instance.Achievements.Keys);

        // Restarting with the same profile reloads the saved achievements JSON, whose Win5Races
        // count matches Records.Won.
        Play.Start(profile);
        var saved = JsonUtility.FromJson<SocialInterface.UserAchievements>(PlayerPrefs.GetString("achievements"));
        Assert.Equal(won + 1, saved.saved.Find(a => a.type == SocialInterface.AchievementTypes.Win5Races).count);
        // A new Host drives the game started again above.
        host = new Host();
        string shown = Logged(() =>
        {
            host.Do("tap Achievements");
            host.Do("tap Leaderboards");
        });
        // The achievement and leaderboard screens print their entries to the console, which Logged
        // captures.
        Assert.Contains("ACHIEVEMENT_ID_WIN_1ST_RACE 100%", shown);
        Assert.Contains("LEADERBOARD_ID_RACES_WON " + (won + 1), shown);
    }

    [Fact]
    public void SoundTogglesAreSavedTheMusicRestsInARaceAndThePlaylistMovesOn()
    {
        string profile = Play.NewProfile();
        var host = Play.StartInMenu(profile);
        var music = SoundManager.Instance.MusicPlayer;
        // The menu opens playing the first track.
        Assert.True(music.clip == SoundManager.Instance.Musics[0] && music.isPlaying);
        host.Do("tap Sound");
        // Turning sound off zeroes the effects volume. After a restart the toggle stays off, while
        // music stays at full volume.
        Assert.Equal(0, SoundManager.CurrentSoundVolume);
        Play.Start(profile);
        Assert.False(Play.Named("Sound").GetComponent<UnityEngine.UI.Toggle>().isOn);
        Assert.Equal((0f, 1f), (SoundManager.CurrentSoundVolume, SoundManager.CurrentMusicVolume));

        host = new Host();
        music = SoundManager.Instance.MusicPlayer;
        host.Do("tap QuickRace");
        // Music goes silent during a race and returns to full on exit.
        Assert.Equal(0, music.volume);
        host.Do("tap ExitRace");
        Assert.Equal(1, music.volume);
        // Thirty seconds after leaving, the menu is up rather than the result panel. Running the
        // rest of the first track's length then moves the player on to the second track.
        host.Run(30);
        Assert.True(ScreenManager.Instance.PanelMenu.activeSelf);
        Assert.False(ScreenManager.Instance.PanelRaceFinished.activeSelf);
        host.Run(SoundManager.Instance.Musics[0].length - 30);
        Assert.Equal(SoundManager.Instance.Musics[1], music.clip);
    }

    [Fact]
    public void NoticesRunTheirCallbacksInstagramPaysOnceAndStatsShowTheProfile()
    {
        var host = Play.StartInMenu();
        string called = null;
        // Each notice button runs its own callback, and OK also hides the notice panel.
        ScreenManager.Instance.OnNotifOk = () => called = "ok";
        ScreenManager.Instance.OnNotifClose = () => called = "close";
        ScreenManager.Instance.ShowNotification("TEST", "A notice.");
        host.Do("tap NotifClose");
        Assert.Equal("close", called);
        ScreenManager.Instance.ShowNotification("TEST", "A notice.");
        host.Do("tap NotifOk");
        Assert.Equal("ok", called);
        Assert.False(ScreenManager.Instance.PanelNotification.activeSelf);

        int coins = Play.Amount(UserData.CurrencyTypes.Gold), gems = Play.Amount(UserData.CurrencyTypes.Diamond);
        host.Do("tap Instagram");
        // The Instagram button pays 150 coins and 3 gems and then hides itself.
        Assert.Equal((coins + 150, gems + 3), (Play.Amount(UserData.CurrencyTypes.Gold), Play.Amount(UserData.CurrencyTypes.Diamond)));
        Assert.False(ScreenManager.Instance.InstagramInteraction.gameObject.activeSelf);

        host.Do("tap Stats");
        // Stats are read back as text, and the online record uses the "W - L" layout.
        Assert.Equal(("1", "0", "0"), (Play.Text("RacesWon"), Play.Text("CarsUnlocked"), Play.Text("DaysPlayed")));
        Assert.Equal("0 (W) - 0 (L)", ScreenManager.Instance.OnlineRecord.text);
    }

    [Fact]
    public void SelfChecks()
    {
        var host = Play.StartInMenu();
        string log = Logged(() =>
        {
            // RaceCosts and SocialInterface run their own checks and report on the console. Any
            // "Error:" line fails the test, and the log is echoed so it shows in the test output.
            RaceCosts.TestCase();
            SocialInterface.TestCase();
        });
        Console.Write(log);
        Assert.DoesNotContain("Error:", log);
        Assert.Contains("Achievement unlocked: J35UAWinsx5", log);
        // The checks leave the career at 54, its full count of steps.
        Assert.Equal(54, UserData.User._Records.GetCareerProgress());

        var line = Play.Named("Line").GetComponent<LineRenderer>();
        host.Do("key Space");
        host.Do("key Space");
        // Two Space presses leave a line with two points.
        Assert.Equal(2, line.positionCount);
    }
}
