/*
 * Drives whole races through the Host: the first-start tutorial and its saved profile, quick races
 * against a bot, the career tiles, and the race scene's camera, HUD and background. Tests assert
 * on Manager's cars and game status, UserData balances and records, and ScreenManager panels, and
 * each ends by checking that the engine recorded no errors. Cars[1] is the player and Cars[0] the
 * opponent.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Start, the tutorial, a race against a bot and the career.</summary>
public class RaceTests
{
    [Fact]
    public void FirstStartMakesTheProfileRunsTheTutorialAndASecondStartKeepsIt()
    {
        string profile = Play.NewProfile();
        var host = Play.Start(profile);
        // Start, rather than StartInMenu, leaves a new profile in the tutorial.
        Assert.True(UserData.IsTutorial);
        Assert.Equal("J3.2 E/G", Manager.Instance.Cars[1].CData.Id);
        Assert.Equal(2, Manager.Instance.Cars[1].GasParticle.Count);
        // A new profile owns one car and starts with 1000 coins and 25 gems.
        Assert.Equal(new[] { "D1.5 A/T" }, UserData.User.CarList.Select(c => c.CarId));
        Assert.Equal((1000, 25), (Play.Amount(UserData.CurrencyTypes.Gold), Play.Amount(UserData.CurrencyTypes.Diamond)));
        // careerHolder has one child besides the tiles; the 54 tiles sit at indexes 1 to 54.
        Assert.Equal(54, ScreenManager.Instance.careerHolder.childCount - 1);
        Assert.Equal(1f, ScreenManager.Instance.AssetLoadFill.fillAmount, 3);

        Play.Race(host);
        host.Do("tap Collect");
        host.Run(1.5f);
        // Collecting the tutorial race brings the welcome notice, and its payout lifts coins above
        // the starting 1000.
        Assert.Equal("WELCOME", ScreenManager.Instance.NotificationHeaderText.text);
        int coins = Play.Amount(UserData.CurrencyTypes.Gold);
        Assert.True(coins > 1000);

        // Starting the same profile again skips the tutorial and opens the menu, keeping the coins
        // and the one completed race.
        Play.Start(profile);
        Assert.False(UserData.IsTutorial);
        Assert.Equal(Manager.GameStatus.NotPlaying, Manager.CurrentGameStatus);
        Assert.True(ScreenManager.Instance.PanelMenu.activeSelf);
        Assert.Equal((coins, 1), (Play.Amount(UserData.CurrencyTypes.Gold), UserData.User._Records.CompletedAll));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void QuickRaceCountsDownRacesALowLevelBotAndPaysTheCollectedPayout()
    {
        var host = Play.StartInMenu();
        int coins = Play.Amount(UserData.CurrencyTypes.Gold);
        host.Do("tap QuickRace");
        Assert.Equal(Manager.GameStatus.Counting, Manager.CurrentGameStatus);
        host.Run(0.1f);
        // The countdown lasts about three seconds: at 0.1 s it reads 3, and after 3.1 s the race
        // has started.
        Assert.Equal("3", ScreenManager.Instance.GameCounter.counterText.text);
        // At level 1 the bot drives a low-level car.
        Assert.Contains(Manager.Instance.Cars[0].CData.Id, CarData.LowLevelCars);
        Assert.False(ScreenManager.Instance.PanelMenu.activeSelf);
        host.Run(3);
        Assert.Equal(Manager.GameStatus.Started, Manager.CurrentGameStatus);

        host.Do("swipe up");
        Assert.Equal("2", ScreenManager.Instance.CurrentGear.text);
        host.Do("swipe down");
        Assert.Equal("1", ScreenManager.Instance.CurrentGear.text);
        // A lazy race loses, so both finish times are filled in and the player's is red, and the
        // loss pays 25 coins.
        Play.Race(host, lazy: true);
        Assert.True(ScreenManager.Instance.MatchResultLose.activeSelf);
        Assert.NotEqual("", ScreenManager.Instance.FinishTimeUser.text);
        Assert.NotEqual("", ScreenManager.Instance.FinishTimeOpponent.text);
        Assert.Equal(Color.red, ScreenManager.Instance.FinishTimeUser.color);
        host.Run(1);
        Assert.Equal("25 COINS", Play.Text("Payout"));
        host.Do("tap Collect");
        Assert.Equal(coins + 25, Play.Amount(UserData.CurrencyTypes.Gold));
        Assert.True(ScreenManager.Instance.PanelMenu.activeSelf);

        Play.Tune(7);
        int won = UserData.User._Records.Won;
        host.Do("tap QuickRace");
        Play.Race(host);
        Assert.True(ScreenManager.Instance.MatchResultWin.activeSelf);
        Assert.Equal(won + 1, UserData.User._Records.Won);
        host.Do("tap Collect");
        // The win pays 500 coins, the level-1 won entry of RaceCosts.
        Assert.Equal(coins + 25 + 500, Play.Amount(UserData.CurrencyTypes.Gold));

        // From level 3 the bot's parts have levels, and its car counts them.
        UserData.User.AddCurrency(UserData.CurrencyTypes.Level, 3 - Play.Amount(UserData.CurrencyTypes.Level));
        // Adding 3 minus the current level sets the level to exactly 3 before this race.
        host.Do("tap QuickRace");
        var bot = Manager.Instance.Cars[0];
        Assert.True(bot.UData.TotalUpgrade() > 0);
        // TotalUpgrades is a private GameCar field, so reflection reads it to compare with the
        // bot's upgrade data.
        Assert.Equal(bot.UData.TotalUpgrade(), typeof(GameCar).GetField("TotalUpgrades", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bot));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void CareerTilesRaceTheirCarAndAWinAdvancesAndPaysTheStepOnce()
    {
        var host = Play.StartInMenu();
        Play.Tune(7);
        int gems = Play.Amount(UserData.CurrencyTypes.Diamond);
        host.Do("tap Career");
        // Child 2 is the second career step. It is locked until the first is won, and tapping it
        // starts no race.
        var second = ScreenManager.Instance.careerHolder.GetChild(2);
        Assert.True(second.Find("locked").gameObject.activeSelf);
        host.Do("tap Race 2");
        Assert.Equal(Manager.GameStatus.NotPlaying, Manager.CurrentGameStatus);

        host.Do("tap Race 1");
        // The first step pits the player against the starter car.
        Assert.Equal("D1.5 A/T", Manager.Instance.Cars[0].CData.Id);
        Assert.False(ScreenManager.Instance.careerPanel.gameObject.activeInHierarchy);
        Play.Race(host);
        Assert.True(ScreenManager.Instance.MatchResultWin.activeSelf);
        // The first career win sets progress to one and pays 5 gems when collected; then step two
        // unlocks and step one shows as achieved.
        Assert.Equal(1, UserData.User._Records.GetCareerProgress());
        host.Do("tap Collect");
        Assert.Equal(gems + 5, Play.Amount(UserData.CurrencyTypes.Diamond));
        host.Do("tap Career");
        Assert.True(second.Find("unlocked").gameObject.activeSelf);
        Assert.True(ScreenManager.Instance.careerHolder.GetChild(1).Find("achieved").gameObject.activeSelf);

        int coins = Play.Amount(UserData.CurrencyTypes.Gold);
        host.Do("tap Race 1");
        Play.Race(host);
        host.Do("tap Collect");
        Assert.Equal(1, UserData.User._Records.GetCareerProgress());
        // Winning step one again keeps progress at one and pays another 5 gems and no coins.
        Assert.Equal((gems + 10, coins), (Play.Amount(UserData.CurrencyTypes.Diamond), Play.Amount(UserData.CurrencyTypes.Gold)));

        // A quick race won after leaving the current step, or after losing it, pays the level
        // table and leaves the career where it was.
        foreach (bool leave in new[] { true, false })
        {
            // Tune(1) makes the lazy race a loss, and Tune(7) is used with the exit path.
            Play.Tune(leave ? 7 : 1);
            host.Do("tap Race 2");
            if (leave)
                host.Do("tap ExitRace");
            else
            {
                Play.Race(host, lazy: true);
                host.Do("tap Collect");
            }
            Play.Tune(7);
            coins = Play.Amount(UserData.CurrencyTypes.Gold);
            host.Do("tap QuickRace");
            Play.Race(host);
            // The expected payout is the level's won, offline entry (arguments: level, online,
            // won), the same table a quick race pays from.
            RaceCosts.GetCost(Play.Amount(UserData.CurrencyTypes.Level), false, true, out int payout, out _);
            host.Do("tap Collect");
            Assert.Equal((1, coins + payout), (UserData.User._Records.GetCareerProgress(), Play.Amount(UserData.CurrencyTypes.Gold)));
        }

        host.Do("key Q");
        // Pressing Q moves the career to its end: all 54 steps done and the starter car's career
        // finished.
        Assert.Equal(54, UserData.User._Records.GetCareerProgress());
        Assert.True(UserData.User.IsCareerFinished("D1.5 A/T"));
        host.Do("tap Career");
        host.Run(1);
        // Opening the career scrolls to the last step, so tile 54 is on screen and tile 1 is above
        // it.
        Assert.InRange(ScreenManager.Instance.careerHolder.GetChild(54).position.y, 0, Screen.height);
        Assert.True(ScreenManager.Instance.careerHolder.GetChild(1).position.y > Screen.height);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheRaceSceneAndHudFollowThePlayerAndABigWinSetsOffFireworks()
    {
        var host = Play.StartInMenu();
        Play.Tune(7);
        host.Do("tap QuickRace");
        var player = Manager.Instance.Cars[1];
        var generator = Play.Named("Background").GetComponent<BGGenerator>();
        host.Run(4);
        // The loop shifts up whenever rpm is within 200 of the red line and steps frame by frame
        // until the player's _Finish turns non-negative or 3600 frames pass.
        for (int i = 0; i < 3600 && player._Finish < 0; i++)
        {
            if (player.rpm >= player.CData.RedLine - 200)
                host.Do("swipe up");
            host.Frame();
            if (i == 240)
            {
                // At frame 240 the camera leads the player by 3 units, and the bot's minimap value
                // lies between 0.01 and 1. The rpm pointer has also turned and the engine sound
                // follows rpm.
                Assert.Equal(player.transform.position.x + 3, Camera.main.transform.position.x, 3);
                Assert.InRange(Manager.Instance.Cars[0].MinimapTarget.value, 0.01f, 1);
                Assert.NotEqual(Quaternion.identity.eulerAngles, ScreenManager.Instance.RPMPointer.localRotation.eulerAngles);
                Assert.Equal(player.rpm, player.EngineSound.engineCurrentRPM);
                // The second background has moved beyond 8.2 and stays within 8.2 of the camera,
                // so it keeps up with the player.
                Assert.True(generator.backgrounds[1].transform.position.x > 8.2f);
                Assert.InRange(Camera.main.transform.position.x - generator.backgrounds[1].transform.position.x, -8.2f, 8.2f);
            }
        }
        // The big win sets off the fireworks. The player keeps rolling more than 10 units past the
        // line in the next second, and finishing the race flow turns the fireworks off.
        Assert.True(ScreenManager.Instance.FireworkColorful.activeSelf);
        float line = player.transform.position.x;
        host.Run(1);
        Assert.True(player.transform.position.x > line + 10);
        Play.Race(host);
        Assert.False(ScreenManager.Instance.FireworkColorful.activeSelf);
        Assert.Empty(Engine.Errors);
    }
}
