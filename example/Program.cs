using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

/// <summary>
/// The host: builds the scene, runs 60 frames a second in real time and reads one command a line
/// from standard input. The game's log goes to standard output.
/// </summary>
public static class Program
{
    const string Help = "usage: Example [--profile FILE] [--fb-id ID] [--fb-name NAME] | --relay [PORT]";

    public static int Main(string[] args)
    {
        string profile = "player.prefs";
        for (int i = 0; i < args.Length; i++)
        {
            string value = i + 1 < args.Length ? args[i + 1] : null;
            switch (args[i])
            {
                case "--profile":
                    profile = value;
                    i++;
                    break;
                case "--fb-id":
                    Facebook.Unity.FB.LocalAccountId = value;
                    i++;
                    break;
                case "--fb-name":
                    Facebook.Unity.FB.LocalAccountName = value;
                    i++;
                    break;
                case "--relay":
                    Valvizo.Relay.Run(value != null ? int.Parse(value) : Valvizo.Network.DefaultPort);
                    return 0;
                default:
                    Console.WriteLine(Help);
                    return args[i] == "--help" ? 0 : 2;
            }
        }

        PlayerPrefs.FilePath = profile;
        Scene.Build();
        var host = new Host();
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Add(line);
            lines.Add("quit");
        }) { IsBackground = true }.Start();

        Console.WriteLine(Host.Usage);
        var clock = Stopwatch.StartNew();
        for (long frame = 1; !host.Quit; frame++)
        {
            if (!host.Busy && lines.TryTake(out var line))
            {
                Console.WriteLine("> " + line);
                host.Command(line);
            }
            host.Frame();
            var ahead = TimeSpan.FromSeconds(frame * Host.FrameTime) - clock.Elapsed;
            if (ahead > TimeSpan.Zero)
                Thread.Sleep(ahead);
        }
        return 0;
    }
}
