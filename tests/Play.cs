using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the host does, in this process and without waiting for real time. Each
/// start puts the game's static fields back to what they held before the first one, as a new
/// process would have them.
/// </summary>
public static class Play
{
    static readonly Dictionary<FieldInfo, object> statics = Snapshot();

    static Dictionary<FieldInfo, object> Snapshot()
    {
        var fields = new Dictionary<FieldInfo, object>();
        foreach (var type in typeof(Manager).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition))
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsInitOnly && !f.IsLiteral)
                    fields[f] = f.GetValue(null);
        }
        return fields;
    }

    public static string NewProfile() => Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N") + ".prefs");

    /// <summary>A start with this profile file, run until the game has loaded and signed in.</summary>
    public static Host Start(string profile = null)
    {
        foreach (var f in statics)
            f.Key.SetValue(null, f.Value);
        Engine.Reset();
        UnityEngine.Random.InitState(7);
        PlayerPrefs.FilePath = profile ?? NewProfile();
        Scene.Build();
        var host = new Host();
        for (int i = 0; i < 600 && !(UserData.IsLoaded && !ScreenManager.Instance.PanelAssetLoad.activeSelf); i++)
            host.Frame();
        Assert.True(UserData.IsLoaded);
        return host;
    }

    /// <summary>A start past the tutorial race, with its payout collected and the welcome notice closed.</summary>
    public static Host StartInMenu(string profile = null)
    {
        var host = Start(profile);
        if (UserData.IsTutorial)
        {
            Race(host);
            host.Do("tap Collect");
            host.Run(1.5f);
            host.Do("tap NotifOk");
        }
        Assert.True(ScreenManager.Instance.PanelMenu.activeSelf);
        return host;
    }

    /// <summary>Runs the race to its result, shifting up near the red line, or never with lazy.</summary>
    public static void Race(Host host, bool lazy = false)
    {
        for (int i = 0; i < 3600 && !ScreenManager.Instance.PanelRaceFinished.activeSelf; i++)
        {
            var car = Manager.Instance.Cars[1];
            if (!lazy && Manager.CurrentGameStatus == Manager.GameStatus.Started && car.enabled
                && car.rpm >= car.CData.RedLine - 200 && car.CurrentGear < car.CData.GetGears.Count - 1)
                host.Do("swipe up");
            else
                host.Frame();
        }
        Assert.True(ScreenManager.Instance.PanelRaceFinished.activeSelf);
    }

    /// <summary>The ten-match video deal shown, as after a tenth race, and closed.</summary>
    public static void DeclineVideoDeal(Host host)
    {
        UserData.User._TenMatchType = UserData.TenMatchType.VideoAd;
        UserData.User._Records.CompletedAll = 10;
        Manager.Instance.StartCoroutine(UserData.User.CheckTenMatch(false));
        Assert.Equal("VIDEO DEAL", ScreenManager.Instance.NotificationHeaderText.text);
        host.Do("tap NotifClose");
    }

    /// <summary>Every part of the current car at the level given, so that it outruns the bots.</summary>
    public static void Tune(int level)
    {
        foreach (var item in UserData.User.CarList[UserData.User.CurrentCar].Items)
            item.Level = level;
    }

    public static string Text(string name) => Named(name).GetComponent<UnityEngine.UI.Text>().text;

    public static GameObject Named(string name) => Engine.Objects.First(o => o && o.name == name);

    public static int Amount(UserData.CurrencyTypes type) => UserData.User.Currencies.Find(x => x.Type == type).Amount;
}
