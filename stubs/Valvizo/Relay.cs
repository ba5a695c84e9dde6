// Stand-in for the game's server (not available): a plain relay on 127.0.0.1 that the Valvizo
// client stand-in in Network.cs talks to (wire format in Wire.cs). It logs players in under unique
// names, pairs them two by two in the order they ask to play, relays text to a named player,
// answers pings and tells the other lobby member when a player leaves.
#nullable disable
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Valvizo
{
    public static class Relay
    {
        /// <summary>Runs a relay until the process ends (for a "--relay [port]" host option).</summary>
        public static void Run(int port = Network.DefaultPort)
        {
            using RelayHost host = Start(port);
            Console.WriteLine("relay listening on 127.0.0.1:" + host.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts a relay in the background; port 0 picks a free one. Dispose stops it.</summary>
        public static RelayHost Start(int port = Network.DefaultPort)
        {
            return new RelayHost(port);
        }
    }

    /// <summary>A running relay; see Relay.Start.</summary>
    public sealed class RelayHost : IDisposable
    {
        const int SendTimeoutMs = 2000;

        sealed class Player
        {
            public TcpClient Client;
            public readonly object WriteLock = new object();
            public string Name;          // null until logged in
            public List<Player> Lobby;   // the lobby's members, master first; null when in none
        }

        readonly TcpListener listener;
        readonly object gate = new object();
        readonly HashSet<Player> connections = new HashSet<Player>();
        readonly Dictionary<string, Player> byName = new Dictionary<string, Player>(StringComparer.Ordinal);
        readonly List<Player> waiting = new List<Player>();
        volatile bool disposed;

        /// <summary>The port the relay listens on.</summary>
        public int Port { get; }

        internal RelayHost(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "relay accept" }.Start();
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            listener.Stop();
            List<Player> all;
            lock (gate)
            {
                all = new List<Player>(connections);
            }
            foreach (Player p in all)
            {
                p.Client.Close();
            }
        }

        void AcceptLoop()
        {
            while (!disposed)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    if (disposed) return;
                    continue;
                }
                client.NoDelay = true;
                client.SendTimeout = SendTimeoutMs;
                var player = new Player { Client = client };
                lock (gate)
                {
                    if (disposed)
                    {
                        client.Close();
                        return;
                    }
                    connections.Add(player);
                }
                new Thread(() => Serve(player)) { IsBackground = true, Name = "relay client" }.Start();
            }
        }

        void Serve(Player player)
        {
            try
            {
                var reader = new StreamReader(player.Client.GetStream(), new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (!Handle(player, Wire.Decode(line))) break;
                }
            }
            catch (Exception)
            {
                // Dropped connection: handled below like a logout.
            }
            finally
            {
                lock (gate)
                {
                    Leave(player);
                    connections.Remove(player);
                }
                player.Client.Close();
            }
        }

        // Returns false when the connection should end.
        bool Handle(Player player, string[] words)
        {
            lock (gate)
            {
                switch (words[0])
                {
                    case Wire.Login:
                        string name = Wire.Arg(words, 1);
                        if (player.Name != null)
                            Send(player, Wire.LoginFail, "already logged in");
                        else if (name.Length == 0)
                            Send(player, Wire.LoginFail, "empty user name");
                        else if (byName.ContainsKey(name))
                            Send(player, Wire.LoginFail, "name taken: " + name);
                        else
                        {
                            player.Name = name;
                            byName[name] = player;
                            Send(player, Wire.LoginOk);
                        }
                        break;
                    case Wire.PingOp:
                        Send(player, Wire.Pong, Wire.Arg(words, 1));
                        break;
                    case Wire.Play:
                        if (player.Name == null || player.Lobby != null || waiting.Contains(player)) break;
                        waiting.Add(player);
                        if (waiting.Count >= 2)
                        {
                            var lobby = new List<Player> { waiting[0], waiting[1] };
                            waiting.RemoveRange(0, 2);
                            foreach (Player member in lobby)
                            {
                                member.Lobby = lobby;
                            }
                            foreach (Player member in lobby)
                            {
                                Send(member, Wire.Lobby, lobby[0].Name, lobby[0].Name, lobby[1].Name);
                            }
                        }
                        break;
                    case Wire.Msg:
                        if (player.Name != null && byName.TryGetValue(Wire.Arg(words, 1), out Player to))
                        {
                            Send(to, Wire.Msg, player.Name, Wire.Arg(words, 2));
                        }
                        break;
                    case Wire.Logout:
                        Leave(player);
                        return false;
                }
                return true;
            }
        }

        // Takes the player off the name list, the queue and its lobby. Caller holds gate.
        void Leave(Player player)
        {
            waiting.Remove(player);
            if (player.Lobby != null)
            {
                foreach (Player other in player.Lobby)
                {
                    if (other == player) continue;
                    other.Lobby = null;
                    Send(other, Wire.Left, player.Name);
                }
                player.Lobby = null;
            }
            if (player.Name != null && byName.TryGetValue(player.Name, out Player named) && named == player)
            {
                byName.Remove(player.Name);
            }
        }

        static void Send(Player to, params string[] words)
        {
            byte[] bytes = Wire.Encode(words);
            lock (to.WriteLock)
            {
                try
                {
                    to.Client.GetStream().Write(bytes, 0, bytes.Length);
                }
                catch (Exception)
                {
                    // A stuck or dead client: close it; its reader thread then cleans up.
                    to.Client.Close();
                }
            }
        }
    }
}
