// Stand-in for the Valvizo network client (outside library, not available): a working replacement
// written from its callers in src/. It talks to the relay in Relay.cs over TCP (see Wire.cs).
#nullable disable
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Valvizo.Messages;

namespace Valvizo
{
    /// <summary>The lobby the local player was paired into.</summary>
    public sealed class Lobby
    {
        /// <summary>Name of the lobby's first player.</summary>
        public string Master;
    }

    /// <summary>
    /// Client side: log in under a name, ask for a match, relay text to a named player. Work that
    /// waits on the network runs on background threads; every event is raised from Update, which
    /// the game calls each frame on its own thread.
    /// </summary>
    public static class Network
    {
        /// <summary>Port used when Host names no port.</summary>
        public const int DefaultPort = 7350;

        const int ConnectTimeoutMs = 5000;
        const int LoginTimeoutMs = 5000;
        const int SendTimeoutMs = 2000;
        const int PingIntervalMs = 1000;

        /// <summary>"host" or "host:port"; trimmed when connecting.</summary>
        public static string Host;

        /// <summary>The name given to the last Login.</summary>
        public static string Username { get; private set; }

        /// <summary>True from OnLoginSuccess until Logout or a dropped connection.</summary>
        public static bool IsConnected { get; private set; }

        /// <summary>True from OnLobbyJoined until the lobby ends (a member leaves, or Logout).</summary>
        public static bool IsInLobby { get; private set; }

        /// <summary>The last lobby joined; never null (Master is null before the first lobby).</summary>
        public static Lobby CurrentLobby { get; private set; } = new Lobby();

        static volatile float ping;

        /// <summary>Last measured round trip to the server, in seconds.</summary>
        public static float Ping => ping;

        /// <summary>Seconds between status relays.</summary>
        public static float RefreshRate { get; set; } = 0.1f;

        /// <summary>Game time of the next status relay; set by the game.</summary>
        public static float NextRelayUpdate { get; set; }

        public static event Action OnLoginSuccess;
        public static event Action<string> OnLoginFailed;
        public static event Action<bool> OnLobbyJoined;
        public static event Action<string> OnPlayerConnected;
        public static event Action<string> OnPlayerDisconnected;
        public static event Action<P2PMessage> OnRelayMessage;
        public static event Action OnLogout;

        // The connection in use; null when logged out. Only the game thread changes it.
        static Session current;

        // Work posted by background threads (and by Logout) for Update to run. An item tagged with
        // a session is dropped once that session is no longer current.
        static readonly ConcurrentQueue<(Session session, Action action)> inbox =
            new ConcurrentQueue<(Session session, Action action)>();

        /// <summary>Nothing to set up: events are raised from Update, which the owner calls each frame.</summary>
        public static void Initialize(UnityEngine.MonoBehaviour owner)
        {
        }

        /// <summary>Connects to Host and logs in; answers with OnLoginSuccess or OnLoginFailed.</summary>
        public static void Login(string name)
        {
            Logout(false);
            Username = name;

            var session = new Session(name);
            current = session;
            if (string.IsNullOrEmpty(name))
            {
                session.Fail("empty user name");
            }
            else if (!TryParseHost(Host, out string host, out int port, out string error))
            {
                session.Fail(error);
            }
            else
            {
                session.Start(host, port);
            }
        }

        /// <summary>Asks the server for a match; answers with OnLobbyJoined and OnPlayerConnected.</summary>
        public static void Play()
        {
            if (!IsConnected || current == null)
            {
                UnityEngine.Debug.Log("Valvizo: Play ignored, not logged in.");
                return;
            }
            current.Send(Wire.Play);
        }

        /// <summary>Relays text to the named player; does nothing without a name or a connection.</summary>
        public static void SendMessage(string to, string text)
        {
            if (string.IsNullOrEmpty(to) || !IsConnected || current == null)
            {
                return;
            }
            current.Send(Wire.Msg, to, text ?? "");
        }

        /// <summary>Leaves the server; OnLogout follows on the next Update when raise is true.</summary>
        public static void Logout(bool raise)
        {
            Session session = current;
            current = null;
            if (session != null)
            {
                session.Send(Wire.Logout);
                session.Close();
            }
            IsConnected = false;
            IsInLobby = false;
            if (raise)
            {
                inbox.Enqueue((null, () => OnLogout?.Invoke()));
            }
        }

        /// <summary>Raises the events that arrived since the last call. Call once per frame.</summary>
        public static void Update()
        {
            // Only what is queued now; anything the handlers queue waits for the next frame.
            for (int count = inbox.Count; count > 0 && inbox.TryDequeue(out var item); count--)
            {
                if (item.session == null || item.session == current)
                {
                    item.action();
                }
            }
        }

        // ---- Handlers run by Update for the current session ----

        static void LoggedIn()
        {
            IsConnected = true;
            UnityEngine.Debug.Log("Valvizo: logged in as " + Username);
            OnLoginSuccess?.Invoke();
        }

        static void LoginFailed(string error)
        {
            current = null;
            IsConnected = false;
            IsInLobby = false;
            UnityEngine.Debug.Log("Valvizo: login failed: " + error);
            OnLoginFailed?.Invoke(error);
        }

        static void JoinedLobby(Session session, string master, string[] players)
        {
            IsInLobby = true;
            CurrentLobby = new Lobby { Master = master };
            OnLobbyJoined?.Invoke(true);
            foreach (string player in players)
            {
                if (current != session) break; // a handler logged out
                OnPlayerConnected?.Invoke(player);
            }
        }

        static void PlayerLeft(string name)
        {
            // The server ends the lobby when a member leaves.
            IsInLobby = false;
            OnPlayerDisconnected?.Invoke(name);
        }

        static void Dropped(string reason)
        {
            current = null;
            IsConnected = false;
            IsInLobby = false;
            UnityEngine.Debug.Log("Valvizo: connection lost: " + reason);
            OnLogout?.Invoke();
        }

        static bool TryParseHost(string text, out string host, out int port, out string error)
        {
            string[] parts = (text ?? "").Trim().Split(':');
            host = parts[0];
            port = DefaultPort;
            error = null;
            if (host.Length == 0)
                error = "no server host set";
            else if (parts.Length > 2 || parts.Length == 2 && !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out port))
                error = "bad server address: " + text.Trim();
            return error == null;
        }

        /// <summary>One connection: a reader thread, a ping thread and a locked writer.</summary>
        sealed class Session
        {
            readonly string name;
            readonly object gate = new object();
            readonly object writeLock = new object();
            readonly ManualResetEventSlim stopped = new ManualResetEventSlim(false);
            TcpClient client;
            NetworkStream stream;
            volatile bool closed; // closed by us: stay silent

            public Session(string name)
            {
                this.name = name;
            }

            void Post(Action action)
            {
                inbox.Enqueue((this, action));
            }

            public void Fail(string error)
            {
                Post(() => LoginFailed(error));
            }

            public void Start(string host, int port)
            {
                var thread = new Thread(() => Run(host, port)) { IsBackground = true, Name = "Valvizo reader" };
                thread.Start();
            }

            public void Send(params string[] words)
            {
                NetworkStream s = stream;
                if (closed || s == null) return;
                byte[] bytes = Wire.Encode(words);
                lock (writeLock)
                {
                    try
                    {
                        s.Write(bytes, 0, bytes.Length);
                    }
                    catch (Exception)
                    {
                        // Drop the socket; the reader then reports the lost connection.
                        Abort();
                    }
                }
            }

            public void Close()
            {
                closed = true;
                Abort();
            }

            void Abort()
            {
                stopped.Set();
                lock (gate)
                {
                    client?.Close();
                }
            }

            void Run(string host, int port)
            {
                bool loggedIn = false;
                string error = null;
                try
                {
                    var c = new TcpClient { NoDelay = true, SendTimeout = SendTimeoutMs };
                    lock (gate)
                    {
                        if (closed)
                        {
                            c.Dispose();
                            return;
                        }
                        client = c;
                    }

                    try
                    {
                        using (var cts = new CancellationTokenSource(ConnectTimeoutMs))
                        {
                            c.ConnectAsync(host, port, cts.Token).AsTask().GetAwaiter().GetResult();
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        error = "no answer from server " + host + ":" + port;
                        return;
                    }

                    var reader = new StreamReader(c.GetStream(), new UTF8Encoding(false));
                    stream = c.GetStream();
                    Send(Wire.Login, name);

                    c.ReceiveTimeout = LoginTimeoutMs;
                    string line = reader.ReadLine();
                    c.ReceiveTimeout = 0;
                    string[] reply = line == null ? null : Wire.Decode(line);
                    if (reply == null || reply[0] != Wire.LoginOk)
                    {
                        error = reply == null ? "server closed the connection"
                              : reply[0] == Wire.LoginFail ? Wire.Arg(reply, 1)
                              : "unexpected reply from server: " + line;
                        return;
                    }

                    loggedIn = true;
                    Post(LoggedIn);
                    new Thread(PingLoop) { IsBackground = true, Name = "Valvizo ping" }.Start();

                    while ((line = reader.ReadLine()) != null)
                    {
                        Handle(Wire.Decode(line));
                    }
                    error = "server closed the connection";
                }
                catch (IOException e) when (e.InnerException is SocketException se && se.SocketErrorCode == SocketError.TimedOut)
                {
                    error = "no answer from server " + host + ":" + port;
                }
                catch (Exception e)
                {
                    error = (loggedIn ? "" : "cannot reach " + host + ":" + port + ": ") + e.Message;
                }
                finally
                {
                    if (!closed)
                    {
                        Abort();
                        if (loggedIn)
                        {
                            Post(() => Dropped(error));
                        }
                        else
                        {
                            Fail(error);
                        }
                    }
                }
            }

            void Handle(string[] words)
            {
                switch (words[0])
                {
                    case Wire.Pong:
                        if (long.TryParse(Wire.Arg(words, 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out long stamp))
                        {
                            long elapsed = System.Diagnostics.Stopwatch.GetTimestamp() - stamp;
                            ping = (float)((double)elapsed / System.Diagnostics.Stopwatch.Frequency);
                        }
                        break;
                    case Wire.Lobby:
                        string master = Wire.Arg(words, 1);
                        string[] players = words.Length > 2 ? words[2..] : new string[0];
                        Post(() => JoinedLobby(this, master, players));
                        break;
                    case Wire.Msg:
                        string text = Wire.Arg(words, 2);
                        Post(() => OnRelayMessage?.Invoke(new P2PMessage(text)));
                        break;
                    case Wire.Left:
                        string who = Wire.Arg(words, 1);
                        Post(() => PlayerLeft(who));
                        break;
                }
            }

            void PingLoop()
            {
                while (!closed && !stopped.IsSet)
                {
                    Send(Wire.PingOp, System.Diagnostics.Stopwatch.GetTimestamp().ToString(CultureInfo.InvariantCulture));
                    stopped.Wait(PingIntervalMs);
                }
            }
        }
    }
}
