/*
 * Runs online matches against a Relay on a local port: a second game process for the two-player
 * race, no rival for the bot fallback, and a port left closed for the failed connection. The relay
 * and the rival run in real time, so Live paces frames to the wall clock rather than running them
 * as fast as possible, and it shifts the player's car up on its own, as Play.Race does.
 * StartOnline is the shared opening and leaves the host searching for a match.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Valvizo;
using Xunit;

/// <summary>Online races through the relay: two players, the bot fallback and a failed login.</summary>
public class OnlineTests
{
    /// <summary>Frames paced to real time until done, shifting up near the red line.</summary>
    static void Live(Host host, float seconds, Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        // The bound counts 60 frames a second. The loop stops early once done holds, and the final
        // assert fails if it never does.
        for (int frame = 1; frame <= seconds * 60 && !done(); frame++)
        {
            var car = Manager.Instance.Cars[1];
            if (!host.Busy && Manager.CurrentGameStatus == Manager.GameStatus.Started && car.enabled
                && car.rpm >= car.CData.RedLine - 200 && car.CurrentGear < car.CData.GetGears.Count - 1)
                host.Command("swipe up");
            host.Frame();
            // Game time reached minus real time spent. With 1/60 s frames, frame 30 is at 0.5 s,
            // so at 0.45 s elapsed the loop sleeps 50 ms; when the loop is behind, it doesn't
            // sleep.
            var ahead = TimeSpan.FromSeconds(frame * Host.FrameTime) - clock.Elapsed;
            if (ahead > TimeSpan.Zero)
                Thread.Sleep(ahead);
        }
        Assert.True(done());
    }

    static Host StartOnline(int port, bool declineVideoDeal = false)
    {
        var host = Play.StartInMenu();
        if (declineVideoDeal)
            Play.DeclineVideoDeal(host);
        // Points the network client at the relay on the loopback address.
        Network.Host = "127.0.0.1:" + port;
        host.Do("type UsernameInput ONE");
        // The first FindMatch asks for the internet permission and searches for no one.
        host.Do("tap FindMatch");
        host.Do("tap CancelWaiting");
        host.Do("tap FindMatch");
        return host;
    }

    /// <summary>
    /// The text of the first Text under the component, inactive ones included.
    /// </summary>
    static string Name(Component o) => o.GetComponentInChildren<Text>(true).text;

    [Fact]
    public void TwoHostsRaceThroughTheRelaySeeBothTimesAndTheRivalLeavingTheRematchLeavesABot()
    {
        string rivalProfile = Play.NewProfile();
        // Started once so the rival's profile is past the tutorial before the rival process opens
        // it.
        Play.StartInMenu(rivalProfile);
        // Port 0 lets the system choose a free port, which is read back from relay.Port.
        using var relay = Relay.Start(0);
        // The second player is a host process of its own, from a copy of the host whose server
        // address names this relay.
        string dir = Directory.CreateTempSubdirectory("game-rival-").FullName;
        foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*", SearchOption.AllDirectories))
        {
            string name = Path.GetRelativePath(AppContext.BaseDirectory, file);
            // Only paths whose relative names begin with one of these prefixes are copied.
            if (!new[] { "Example", "Game.dll", "Newtonsoft", "StreamingAssets", "Resources" }.Any(name.StartsWith))
                continue;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, name)));
            File.Copy(file, Path.Combine(dir, name));
        }
        File.WriteAllText(Path.Combine(dir, "StreamingAssets", "serverip.txt"), "127.0.0.1:" + relay.Port);
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        // The rival signs in with this id and name, which the host then shows as its opponent.
        foreach (string arg in new[] { Path.Combine(dir, "Example.dll"), "--profile", rivalProfile, "--fb-id", "200002", "--fb-name", "Second Player" })
            start.ArgumentList.Add(arg);
        using var rival = Process.Start(start);
        try
        {
            // Both output streams are read from the start, so the rival can't block on a full
            // pipe.
            var output = rival.StandardOutput.ReadToEndAsync();
            var errors = rival.StandardError.ReadToEndAsync();
            // The rival's script waits for it to load, signs in, then searches for a match.
            rival.StandardInput.WriteLine("wait 4\ntap FacebookLogin\ntap FacebookLogin\nwait 0.5\ntap FindMatch");
            var host = StartOnline(relay.Port);
            Play.Tune(7);
            int gems = Play.Amount(UserData.CurrencyTypes.Diamond);
            var records = UserData.User._Records;
            int raced = records.CompletedOnline;

            // Allows up to 25 seconds for the match to be found and the race to start.
            Live(host, 25, () => Manager.CurrentGameStatus == Manager.GameStatus.Started);
            rival.StandardInput.WriteLine("wait 1.5\nswipe up\nwait 2\nswipe up\nwait 2\nswipe up\nwait 2\nswipe up\nwait 2\nswipe up");
            // Each frame the rival's car takes the position of its last status relay and drives a frame on.
            var rivalCar = Manager.Instance.Cars[0];
            Live(host, 10, () => rivalCar.CurrentGear >= 2);
            Assert.InRange(rivalCar.transform.localPosition.x - rivalCar.SimulateX, 0f, 2f);
            Live(host, 30, () => ScreenManager.Instance.PanelRaceFinished.activeSelf);
            Assert.Equal(Manager.GameType.Online, Manager.CurrentGameType);
            Assert.Equal("Second Player", Name(ScreenManager.Instance.OpponentName));
            // The rival's car is driven by its status relays: it has shifted as the rival did.
            Assert.True(Manager.Instance.Cars[0].IsOtherPlayer && Manager.Instance.Cars[0].CurrentGear > 0);
            // The match costs one gem.
            Assert.Equal(gems - 1, Play.Amount(UserData.CurrencyTypes.Diamond));
            // One more completed online race, and a record label built from the wins and losses.
            Assert.Equal((raced + 1, records.WonOnline + " (W) - " + records.LoseOnline + " (L)"), (records.WonOnline + records.LoseOnline, ScreenManager.Instance.OnlineRecord.text));
            // Kept to compare with the rival's screen, where the two times swap sides.
            string mine = ScreenManager.Instance.FinishTimeUser.text, theirs = ScreenManager.Instance.FinishTimeOpponent.text;

            // show makes the rival write its screen lines to its output, which are parsed after it
            // exits.
            rival.StandardInput.WriteLine("wait 1\nshow\ntap UserRematch");
            Live(host, 5, () => ScreenManager.Instance.OpponentRematch.text == "Second Player wants to rematch.");
            Assert.True(ScreenManager.Instance.MatchResultWin.activeSelf && Manager.Instance.RewardPayout > 0);
            host.Do("tap UserRematch");
            // By the rematch tap, the balance holds the one-gem fee spent and the payout added.
            Assert.Equal(gems - 1 + Manager.Instance.RewardPayout, Play.Amount(UserData.CurrencyTypes.Diamond));
            Live(host, 15, () => Manager.CurrentGameStatus == Manager.GameStatus.Started);
            // Quitting the rival mid-race turns the match into a bot race, which then runs to its
            // end.
            rival.StandardInput.WriteLine("quit");
            Live(host, 5, () => Manager.CurrentGameType == Manager.GameType.FakeOnline);
            Play.Race(host);
            Assert.Equal(raced + 2, records.CompletedOnline);
            Assert.True(Manager.Instance.Cars[0]._Finish > 0);

            Assert.True(rival.WaitForExit(10000));
            string[] screen = output.Result.Split('\n').Select(l => l.Trim()).ToArray();
            // Reads the number after ": " on the rival's line for a race-finished field.
            double Shown(string name) => double.Parse(screen.First(l => l.StartsWith("PanelRaceFinished/" + name + ": ")).Split(": ")[1], CultureInfo.InvariantCulture);
            Assert.Contains("PanelRaceFinished/OpponentName/Name: ONE", screen);
            // The rival's opponent time must match this host's own time within 0.01, and the other
            // way round.
            Assert.Equal(double.Parse(mine, CultureInfo.InvariantCulture), Shown("FinishTimeOpponent"), 0.01);
            Assert.Equal(double.Parse(theirs, CultureInfo.InvariantCulture), Shown("FinishTimeUser"), 0.01);
            Assert.Equal("", errors.Result);
            Assert.Empty(Engine.Errors);
        }
        finally
        {
            // Kills the rival and its child processes if it is still running, then removes the
            // copied files.
            if (!rival.HasExited)
                rival.Kill(true);
            rival.WaitForExit();
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void AloneForFifteenSecondsTheRaceIsAgainstABotShownAsTheOpponent()
    {
        using var relay = Relay.Start(0);
        var host = StartOnline(relay.Port);
        // The waiting panel covers the button, so no second search runs on after the cancel.
        host.Do("tap FindMatch");
        host.Do("tap CancelWaiting");
        // Sixteen seconds after the cancel, no match has been found.
        host.Run(16);
        Assert.False(ScreenManager.Instance.PanelMatchFound.activeSelf);
        host.Do("tap FindMatch");
        int gems = Play.Amount(UserData.CurrencyTypes.Diamond);
        // The bot wait is timed from the connection: the host is still waiting after 14 seconds
        // and in a bot race by 15.5.
        Live(host, 5, () => Network.IsConnected);
        host.Run(14);
        Assert.True(ScreenManager.Instance.PanelWaiting.activeSelf);
        host.Run(1.5f);
        Assert.Equal(Manager.GameType.FakeOnline, Manager.CurrentGameType);
        Assert.Contains(Name(ScreenManager.Instance.OnlineUsername.transform), CarData.BotList);
        Play.Race(host);
        Assert.False(ScreenManager.Instance.PanelMatchFound.activeSelf);
        // On a fresh profile this bot race is the first completed online race, and it costs one
        // gem.
        Assert.Equal((gems - 1, 1), (Play.Amount(UserData.CurrencyTypes.Diamond), UserData.User._Records.CompletedOnline));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void WithNoRelayFindMatchSaysConnectionFailed()
    {
        int port;
        // The relay is started and disposed at once, only to take a port that nothing listens on
        // afterwards.
        using (var relay = Relay.Start(0))
            port = relay.Port;
        var host = StartOnline(port, declineVideoDeal: true);
        int coins = Play.Amount(UserData.CurrencyTypes.Gold);
        Live(host, 5, () => ScreenManager.Instance.PanelNotification.activeSelf);
        Assert.Equal("Connection failed.", ScreenManager.Instance.NotificationHeaderText.text);
        host.Do("tap NotifOk");
        Assert.Equal(coins, Play.Amount(UserData.CurrencyTypes.Gold));
        // A failed search doesn't fall back to a bot: 16 seconds later neither the waiting panel
        // nor the match panel is open.
        host.Run(16);
        Assert.False(ScreenManager.Instance.PanelWaiting.activeSelf || ScreenManager.Instance.PanelMatchFound.activeSelf);
        Assert.Empty(Engine.Errors);
    }
}
