/*
 * Runs a drag race's whole lifecycle: the local player's car, an AI or fake-online bot, or a real
 * online opponent reached through the Network relay. FindMatch logs in and starts a 15-second
 * timer; a connected peer or the timer's expiry leads to OpponentFound, then StartMatch.
 * StartMatch either syncs clocks with the lobby master through Time messages or, for fake matches,
 * starts after a delay. StartGame and StartCount load the cars and run the countdown, and CountEnd
 * starts the race. Update starts CalculateWinner once both cars are disabled; it pays rewards,
 * updates records and shows the results panel. OnRelayMessage turns incoming JSON into the
 * matching reused message object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Valvizo.Messages;
using Valvizo;
using System;
using UnityEngine.UI;
using UnityEngine.Android;
using UnityEngine.EventSystems;
using UnityEngine.Networking;

public class Manager : MonoBehaviour
{
    /// <summary>
    /// Permission string passed to the Android permission API by RequestInternet.
    /// </summary>
    const string InternetPermission = "android.permission.INTERNET";
    /// <summary>
    /// Assigned in Start; the static CurrentGameStatus setter reaches the cars through it, so the
    /// setter must not run before Start.
    /// </summary>
    public static Manager Instance;
    public Upgrades _Upgrades;
    public Challenges _Challenges;
    public CarData _CarData;
    public UserData _UserData;
    public MobileInput _MobileInput;
    [SerializeField]
    private Canvas MainCanvas;
    /// <summary>
    /// Index 0 is the opponent (bot or remote peer) and index 1 is the local player, as set in
    /// Start.
    /// </summary>
    public GameCar[] Cars = new GameCar[2];
    /// <summary>
    /// Left unchanged by StartGame unless IsAI is true, so OpponentFound and OnLogout must set it
    /// before an online or fake game starts.
    /// </summary>
    public static GameType CurrentGameType;
    public enum GameStatus
    {
        NotPlaying,
        Counting,
        Started
    }
    public enum GameType
    {
        AI,
        FakeOnline,
        Online
    }
    private static GameStatus _CurrentGameStatus;
    Coroutine fireworks;
    /// <summary>
    /// Set when the countdown ends; the elapsed time sent in UserFinish and UserCurrentStatus is
    /// measured from it.
    /// </summary>
    public static DateTime RaceStartTime;
    /// <summary>
    /// Receiver of every SendNetworkMessage call; set by OpponentFound and cleared to null by
    /// BackToMenu.
    /// </summary>
    public static string Opponent;
    /// <summary>
    /// Last ping the peer reported in a CurrentStatus message; UpdateUserStatus adds it to the
    /// lookahead.
    /// </summary>
    private float OpponentPing;
    /// <summary>
    /// Set when the peer's FacebookName message arrives first, so OpponentFound does not then
    /// overwrite the displayed name with the raw username.
    /// </summary>
    private bool fbNameReceived;

    /// <summary>
    /// Returns true only when permission is already granted; otherwise it asks for it and returns
    /// false, so the caller stops and the user must start the action again.
    /// </summary>
    public static bool RequestInternet()
    {
        Debug.Log("RequestInternet ()");

        if (!Permission.HasUserAuthorizedPermission(InternetPermission))
        {
            Debug.Log("Internet is restricted, requesting permission.");
            Permission.RequestUserPermission(InternetPermission);
            return false;
        }

        Debug.Log("True");

        return true;
    }

    /// <summary>
    /// Wires UI buttons and Network events once. Instance must be set before anything reads
    /// CurrentGameStatus.
    /// </summary>
    private void Start()
    {
        _UserData = new UserData();
        Instance = this;

        // Rematch needs both sides to ask. Clicking sends ReRace; if the peer's ReRace already
        // arrived (OpponentRematch text filled), the match starts here. Otherwise the peer starts
        // it when our ReRace reaches it while its own button is hidden.
        ScreenManager.Instance.UserRematch.onClick.AddListener(() =>
        {
            ScreenManager.Instance.OpponentWaiting.text = "Waiting response from " + ScreenManager.Instance.OnlineUsername.GetComponentInChildren<Text>(true).text;
            ScreenManager.Instance.OpponentWaiting.transform.parent.gameObject.SetActive(true);
            SendNetworkMessage(new NetworkMessage()
            {
                Type = MessageTypes.ReRace
            });
            if (!string.IsNullOrEmpty(ScreenManager.Instance.OpponentRematch.text))
            {
                StartMatch(true);
            }

            ScreenManager.Instance.UserRematch.gameObject.SetActive(false);

        });

        // Only the local car takes swipe input; each swipe goes to its ChangeGear.
        Cars[1].IsPlayer = true;
        _MobileInput.OnSwipe += Cars[1].ChangeGear;

        Network.Initialize(this);

        Network.OnLoginSuccess += OnLoginSuccess;
        Network.OnLobbyJoined += OnLobbyJoined;
        Network.OnLoginFailed += OnLoginFailed;
        Network.OnPlayerConnected += OnPlayerConnected;
        Network.OnPlayerDisconnected += OnPlayerDisconnected;
        Network.OnRelayMessage += OnRelayMessage;
        Network.OnLogout += OnLogout;
        ScreenManager.Instance.facebookLogin.onClick.AddListener(() => FacebookLogin.Login());
        ScreenManager.Instance.facebookLogout.onClick.AddListener(() => FacebookLogin.Logout());
        ScreenManager.Instance.UsernameInput.text = PlayerPrefs.GetString("onlineusername");
    }

    /// <summary>
    /// The setter has side effects: it shows disableWhilePlaying objects only in NotPlaying, turns
    /// music off in Counting and on in NotPlaying, and enables gas on both cars only in Started.
    /// </summary>
    public static GameStatus CurrentGameStatus
    {
        get
        {
            return _CurrentGameStatus;
        }
        set
        {
            _CurrentGameStatus = value;
            foreach (var o in ScreenManager.Instance.disableWhilePlaying)
            {
                o.SetActive(value == GameStatus.NotPlaying);
            }

            if(value == GameStatus.Counting)
            {
                SoundManager.Instance.PlayMusic(false);
            }
            else if(value == GameStatus.NotPlaying)
            {
                SoundManager.Instance.PlayMusic(true);
            }

            foreach (var o in Instance.Cars)
            {
                o.EnableGas(value == GameStatus.Started);
            }
        }
    }

    /// <summary>
    /// Starts the countdown, then prepares both cars. Bot-driven types (AI and FakeOnline) get a
    /// generated opponent car; Online keeps the car that arrived in a CarData message.
    /// </summary>
    public void StartGame(bool IsAI, string specificCar = null)
    {
        if (IsAI)
        {
            CurrentGameType = GameType.AI;
        }

        Debug.Log("StartGame(): " + CurrentGameType);
        ScreenManager.Instance.Game(true);
        StartCount();

        if(CurrentGameType == GameType.AI || CurrentGameType == GameType.FakeOnline)
        {
            if(specificCar == null)
            {
                // Players below level 3 face a car from RandomLowLevelCar; from level 3 they face
                // any car from RandomCar.
                _CarData.LoadCar(ref Cars[0], 
                    UserData.User.Currencies.Find(x => x.Type == UserData.CurrencyTypes.Level).Amount < 3 ? _CarData.RandomLowLevelCar() : _CarData.RandomCar(),
                        false, 1, true, false);
            }
            else
            { 
                _CarData.LoadCar(ref Cars[0], specificCar, false, 1.0f, true, false);
            }

            var botCar = new UserData.Car(Cars[0].CData.Id);

            // From level 3 each of the bot's six items gets a random level; Random.Range with ints
            // excludes the maximum, so levels fall in 1..6.
            if (UserData.User.Currencies.Find(x => x.Type == UserData.CurrencyTypes.Level).Amount >= 3)
            {
                for (int y = 0; y < 6; y++)
                {
                    botCar.Items[y].Level = UnityEngine.Random.Range(1, 7);
                }
            }
            Cars[0].UData = botCar;
        }

        // Resets both cars to the same start state (speed 20, gear 0, 2000 rpm, finish -1) so
        // neither keeps values from a previous race.
        for (int x = 0; x < 2; x++)
        {
            Cars[x].speed = 20.0f;
            Cars[x].CurrentGear = 0;
            Cars[x].rpm = 2000.0f;
            Cars[x]._Finish = -1;
            Cars[x].enabled = true;
            Cars[x].keepContinue.enabled = false;
        }
        
        ScreenManager.Instance.OnlineUsername.SetActive(CurrentGameType != GameType.AI);
        Cars[1].UData = UserData.User.CarList[UserData.User.CurrentCar];
        // In the tutorial the player's car is replaced by a fixed car id, though UData still comes
        // from the selected car.
        _CarData.LoadCar(ref Cars[1], UserData.IsTutorial ? "J3.2 E/G" : Cars[1].UData.CarId, false, 1, true, false);
    }

    /// <summary>
    /// Called when the local car finishes. OnlineWon is true when the opponent car is still
    /// enabled, i.e. still racing.
    /// </summary>
    public void EndGame(bool success = true)
    {
        Cars[1].OnlineWon = Cars[0].enabled;
        Debug.Log("EndGame");
        if (success)
        {
            if (Network.IsInLobby)
            {
                // Sends the finish time in seconds since RaceStartTime, with the same still-racing
                // flag, so the peer can record our result.
                SendNetworkMessage(new UserFinish((DateTime.Now - RaceStartTime).TotalSeconds, Cars[0].enabled));
            }

            // Fireworks play only when the player finished while the opponent is more than 20
            // units behind on x.
            if (Cars[0].enabled && Mathf.Abs(Cars[0].transform.position.x - Cars[1].transform.position.x) > 20)
            {
                fireworks = StartCoroutine(FireworksEffect());
            }
        }
        else
        {
            BackToMenu();
        }
    }

    /// <summary>
    /// Runs up to ten bursts of 4.4 s sound and particles plus a 1 s pause, about 54 s in all;
    /// CalculateWinner stops it early.
    /// </summary>
    IEnumerator FireworksEffect()
    {
        ScreenManager.Instance.FireworkColorful.GetComponent<AudioSource>().volume = SoundManager.CurrentSoundVolume;

        for (int count = 10; count > 0; count--)
        {
            ScreenManager.Instance.FireworkColorful.GetComponent<AudioSource>().enabled = true;
            ScreenManager.Instance.FireworkColorful.Open(true);
            yield return new WaitForSeconds(4.4f);
            ScreenManager.Instance.FireworkColorful.GetComponent<ParticleSystem>().Stop();
            ScreenManager.Instance.FireworkColorful.GetComponent<AudioSource>().enabled = false;
            yield return new WaitForSeconds(1.0f);
        }
    }
    /// <summary>
    /// Stops the 10-second MatchStuckWall first, since reaching the countdown means the match did
    /// not stall.
    /// </summary>
    void StartCount()
    {
        if (matchStuck != null)
        {
            StopCoroutine(matchStuck);
        }

        CurrentGameStatus = GameStatus.Counting;
        ScreenManager.Instance.GameCounter.GetComponent<Visibility>().Open(true);
        // CountEnd removes this listener again, so repeated races do not stack handlers.
        ScreenManager.Instance.GameCounter.counterFinish.AddListener(CountEnd);
        ScreenManager.Instance.GameCounter.SetCounter(5, this);
    }


    void CountEnd()
    {
        ScreenManager.Instance.GameCounter.counterFinish.RemoveListener(CountEnd);
        Debug.Log("Start Race!");
        CurrentGameStatus = GameStatus.Started;
        RaceStartTime = DateTime.Now;
    }

    /// <summary>
    /// Network.Update is pumped every frame, so relay events only fire while this component is
    /// active.
    /// </summary>
    private void Update()
    {
        Network.Update();

        if (CurrentGameStatus == GameStatus.Started)
        {
            // CalculateWinner sets status to NotPlaying before its first yield, so this check
            // passes only on one frame per race.
            if (!Cars[0].enabled && !Cars[1].enabled)
            {
                StartCoroutine(CalculateWinner());
            }
        }

        if (CurrentGameStatus == GameStatus.Counting)
        {
            // During the countdown the opponent car is lined up with the player's position.
            Cars[0].SetProperPosition(Cars[1].GetProperPosition());
        }

        if (Input.GetKeyDown(KeyCode.Q))
        {
            UserData.User._Records.IncreaseCareerProgress(54);
        }
    }

    /// <summary>
    /// Handle of the 15-second fake-match timer, stopped when a real opponent is found, login fails
    /// or the menu is shown.
    /// </summary>
    Coroutine fakeMatchListener;
    /// <summary>
    /// Shared by WaitForFakeMatch and SpeedUpGauge so the gauge sweep carries on from where the
    /// wait left it.
    /// </summary>
    float gaugeRot = 0;
    /// <summary>
    /// Sweeps the gauge linearly from 0 to -260 degrees over 15 s; at w = 7.5 s, gaugeRot = -260 /
    /// 15 × 7.5 = -130. Running the full time means no peer joined, so it logs out and fakes an
    /// opponent with a random bot name.
    /// </summary>
    IEnumerator WaitForFakeMatch()
    {
        float w = 0.0f;
        while (w < 15)
        {
            yield return new WaitForSeconds(Time.deltaTime);
            w += Time.deltaTime;
            gaugeRot = -260 / 15.0f * w;
            foreach (RectTransform x in ScreenManager.Instance.waitingGauge)
            {
                x.rotation = Quaternion.Euler(0, 0, gaugeRot);
            }
        }

        Debug.Log("Need to fake match now.");
        Network.Logout(true);
        OpponentFound(CarData.BotList[UnityEngine.Random.Range(0, CarData.BotList.Count)], true);
    }

    /// <summary>
    /// The gem check only blocks matchmaking; the gem is charged in OpponentFound. The login id is
    /// the Facebook id when signed in, otherwise the typed username, which is also saved for next
    /// launch.
    /// </summary>
    public void FindMatch()
    {
        fbNameReceived = false;
        if (UserData.User.Currencies.Find(x => x.Type == UserData.CurrencyTypes.Diamond).Amount < 1)
        {
            ScreenManager.Instance.OnNotifOk = null;
            ScreenManager.Instance.ShowNotification("Not enough gems!", "You need 1 gem to play online.");
            return;
        }

        if(ScreenManager.Instance.UsernameInput.text.Length < 1)
        {
            ScreenManager.Instance.UsernameInput.GetComponentInChildren<Text>().text = "Enter a username.";
            EventSystem.current.SetSelectedGameObject(ScreenManager.Instance.UsernameInput.gameObject);
            return;
        }

        PlayerPrefs.SetString("onlineusername", ScreenManager.Instance.UsernameInput.text);
        ScreenManager.Instance.PanelWaiting.Open(true);
        // When permission was only just requested, this call logs nothing in and starts no timer.
        if(!RequestInternet())
        {
            return;
        }
        Network.Login(FacebookLogin.IsLoggedIn ? FacebookLogin.FacebookId : ScreenManager.Instance.UsernameInput.text);
        fakeMatchListener = StartCoroutine(WaitForFakeMatch());
    }

    /// <summary>
    /// Returns to the menu from matchmaking or a race: logs out, clears opponent state, hides match
    /// panels and stops the fake-match timer.
    /// </summary>
    public void BackToMenu()
    {
        if (Network.IsConnected)
        {
            Network.Logout(true);
        }

        foreach(GameCar x in Cars)
        {
            x.keepContinue.enabled = false;
        }

        Cars[0].IsOtherPlayer = false;
        Opponent = null;
        ScreenManager.Instance.PanelWaiting.Open(false);
        ScreenManager.Instance.PanelMatchFound.Open(false);
        Debug.Log("match closed.");

        if(fakeMatchListener != null)
        {
            StopCoroutine(fakeMatchListener);
        }

        // Leaving a race stops it, so it doesn't run on behind the menu to a result.
        CurrentGameStatus = GameStatus.NotPlaying;
        Career.Active = false;
        ScreenManager.Instance.Game(false);

        if (Network.IsConnected)
        {
            Network.Logout(true);
        }
    }

    /// <summary>
    /// After a successful login the client asks the Network layer to enter play.
    /// </summary>
    void OnLoginSuccess()
    {
        Network.Play();
    }
    /// <summary>
    /// Stops the fake-match timer as well, so a failed login does not later produce a fake
    /// opponent.
    /// </summary>
    void OnLoginFailed(string error)
    {
        Debug.Log("OnLoginFailed () " + error);
        ScreenManager.Instance.PanelWaiting.Open(false);

        if (fakeMatchListener != null)
        {
            StopCoroutine(fakeMatchListener);
        }
        ScreenManager.Instance.OnNotifOk = null;
        ScreenManager.Instance.ShowNotification("Connection failed.", "You may have not an internet connection or the server is on maintenance.");
    }
    void OnLobbyJoined(bool Value)
    {
    }

    /// <summary>
    /// Handled in a coroutine so the 0.1 s delay does not block the event.
    /// </summary>
    void OnPlayerConnected(string Username)
    {
        StartCoroutine(_OnPlayerConnected(Username));
    }

    IEnumerator _OnPlayerConnected(string Username)
    {
        yield return new WaitForSeconds(0.1f);

        Debug.Log("OnPlayerConnected () " + Username);
        // This event also fires for our own join, told apart by username; only another user counts
        // as an opponent.
        if (Username != Network.Username)
        {
            Debug.Log("OpponentFound () " + Username);
            OpponentFound(Username);

            if (FacebookLogin.IsLoggedIn)
            {
                SendNetworkMessage(new FacebookName(FacebookLogin.FacebookName));
            }
        }
        else
        {
            Debug.Log("We are connected to lobby: " + Network.Username);
        }
    }

    Coroutine matchStuck;
    /// <summary>
    /// Common path for real and fake opponents: charges one gem, shows the match-found panel, sets
    /// the game type and name, then starts the match and the 10-second stall guard.
    /// </summary>
    void OpponentFound(string Username, bool IsFakeMatch = false)
    {
        Debug.Log("OpponentFound ()");
        AudioSource.PlayClipAtPoint(SoundManager.Instance.OpeningSound, Camera.main.transform.position, SoundManager.CurrentSoundVolume);
        UserData.User.AddCurrency(UserData.CurrencyTypes.Diamond, -1);
        ScreenManager.Instance.PanelWaiting.Open(false);
        ScreenManager.Instance.PanelMatchFound.Open(true);
        StartCoroutine(SpeedUpGauge());
        // Only a real peer makes car 0 remote-controlled; a fake match leaves it bot-driven.
        Cars[0].IsOtherPlayer = !IsFakeMatch;
        CurrentGameType = IsFakeMatch ? GameType.FakeOnline : GameType.Online;
        Opponent = Username;
        if (!fbNameReceived)
        {
            ScreenManager.Instance.OnlineUsername.transform.Find("icon").gameObject.SetActive(false);
            ScreenManager.Instance.OnlineUsername.GetComponentInChildren<Text>(true).text = Username;
        }

        StartMatch();

        matchStuck = StartCoroutine(MatchStuckWall());

        if (fakeMatchListener != null)
        {
            StopCoroutine(fakeMatchListener);
        }
    }

    /// <summary>
    /// Unless StartCount stops it first, this returns to the menu, so a handshake that never
    /// completes does not leave the player on the match-found panel.
    /// </summary>
    IEnumerator MatchStuckWall()
    {
        //Wall stop the progress in 10 secs
        float w = 10.0f;
        while(w > 0)
        {
            w -= Time.deltaTime;
            yield return new WaitForSeconds(Time.deltaTime);
        }

        BackToMenu();
    }

    /// <summary>
    /// Runs the gauge toward -260 at 200 degrees per second for up to 2 s, stopping early once past
    /// -260; from -130 that takes about 0.65 s.
    /// </summary>
    IEnumerator SpeedUpGauge()
    {
        float f = 2.0f;

        while (f > 0)
        {
            yield return new WaitForSeconds(Time.deltaTime);
            f -= Time.deltaTime;

            if(gaugeRot > -260)
            {
                gaugeRot -= Time.deltaTime * 200;
            }
            else
            {
                f = 0;
            }

            foreach (RectTransform x in ScreenManager.Instance.waitingGauge)
            {
                x.rotation = Quaternion.Euler(0, 0, gaugeRot);
            }
        }
    }

    /// <summary>
    /// With a real peer, only the non-master starts the clock sync; the master waits for the Time
    /// message handled in OnRelayMessage. A fake match goes through SendTime, which starts locally.
    /// </summary>
    void StartMatch(bool IsLoading = false)
    {
        if (IsLoading)
        {
            ScreenManager.Instance.PanelLoading.Open(true);
        }

        Debug.Log("StartMatch");

        if (CurrentGameType != GameType.FakeOnline)
        {
            Debug.Log("Lobby master: " + Network.CurrentLobby.Master);
            if (Network.CurrentLobby.Master != Network.Username)
            {
                Debug.Log("We are not the master. Time is syncing with master. Masters username: " + Network.CurrentLobby.Master);

                StartCoroutine(SendTime());
            }
            else
            {
                Debug.Log("We are the master. Waiting for user time sync.");
                Debug.Log ("Our username: " + Network.Username);
                Debug.Log("Master username: " + Network.CurrentLobby.Master);
            }
        }
        else
        {
            StartCoroutine(SendTime());
        }
    }

    /// <summary>
    /// After 3 s a real match sends our Time.time and car data to the peer; a fake match just
    /// closes the panel and starts the game.
    /// </summary>
    IEnumerator SendTime()
    {
        yield return new WaitForSeconds(3.0f);
        if (CurrentGameType != GameType.FakeOnline)
        {
            SendNetworkMessage(new UserTime(Time.time));
            SendData();
        }
        else
        {
            ScreenManager.Instance.PanelMatchFound.Open(false);
            StartGame(false);
        }
    }

    /// <summary>
    /// After any logout the next match start is treated as FakeOnline and car 0 is no longer
    /// remote-controlled.
    /// </summary>
    void OnLogout()
    {
        Debug.Log("OnDisconnected ()");
        CurrentGameType = GameType.FakeOnline;
        Cars[0].IsOtherPlayer = false;
    }

    /// <summary>
    /// Passes true to Logout when the leaving user is the opponent and false when it is ourselves.
    /// </summary>
    void OnPlayerDisconnected(string Username)
    {
        Debug.Log("OnPlayerDisconnected() " + Username);
        Network.Logout(Username != Network.Username);
    }


    /// <summary>
    /// Base of every relay message; Type is the field OnRelayMessage reads first to choose the
    /// concrete class.
    /// </summary>
    [System.Serializable]
    public class NetworkMessage
    {
        public MessageTypes Type;
    }

    public enum MessageTypes
    {
        CarData, CurrentStatus, Time, UserFinish, ReRace, FacebookName
    }

    /// <summary>
    /// Sends a prediction rather than the current state: CalculateAfter projects the car ahead by
    /// both pings plus the relay refresh rate and updates rpm and speed through ref, so the
    /// projected speed is what is sent.
    /// </summary>
    public void UpdateUserStatus()
    {
        float current_rpm = Cars[1].rpm;
        float current_speed = Cars[1].speed;

        SendNetworkMessage(new UserCurrentStatus(
            Cars[1].CalculateAfter(Cars[1].transform.localPosition.x, Network.Ping + OpponentPing + Network.RefreshRate, ref current_rpm, ref current_speed),
            (DateTime.Now - RaceStartTime).TotalSeconds, 
            Cars[1].CurrentGear, 
            current_speed, 
            Network.Ping));
    }


    /// <summary>
    /// One reusable instance per message type; FromJsonOverwrite fills them in place, so a field
    /// absent from a message keeps its last value.
    /// </summary>
    private NetworkMessage _networkmessage = new NetworkMessage();
    private UserCarData _usercardata = new UserCarData();
    private UserCurrentStatus _usercurrentstatus = new UserCurrentStatus();
    private UserTime _usertime = new UserTime();
    private UserFinish _userfinish = new UserFinish();
    private FacebookName _facebookname = new FacebookName();

    /// <summary>
    /// Deserializes twice: once into the base class to read Type, then into the matching typed
    /// object.
    /// </summary>
    void OnRelayMessage(P2PMessage message)
    {
        JsonUtility.FromJsonOverwrite(message.message, _networkmessage);
        switch (_networkmessage.Type)
        {
            case MessageTypes.FacebookName:
                JsonUtility.FromJsonOverwrite(message.message, _facebookname);
                Debug.Log("Facebook name received: " + _facebookname._Name);
                ScreenManager.Instance.OnlineUsername.GetComponentInChildren<Text>(true).text = _facebookname._Name;
                StartCoroutine(LoadFacebookImage());
                fbNameReceived = true;
                break;
            case MessageTypes.CarData:
                JsonUtility.FromJsonOverwrite(message.message, _usercardata);
                Cars[0].UData = _usercardata.CData;
                _CarData.LoadCar(ref Cars[0], _usercardata.CData.CarId, false, 1.0f, true, false);
                break;
            case MessageTypes.CurrentStatus:
                JsonUtility.FromJsonOverwrite(message.message, _usercurrentstatus);
                Cars[0].SimulateX = (float)_usercurrentstatus.distance;

                // The opponent car is moved by the difference between the reported gear and its
                // current gear; e.g. reported 3 against local 1 passes +2.
                int diff_gear = _usercurrentstatus.gear - Cars[0].CurrentGear;

                Cars[0].ChangeGear(diff_gear);

                OpponentPing = (float)_usercurrentstatus.ping;

                //if gear = 0 then ignore more speed changes due to latent packets with higher speed
                if (Cars[0].CurrentGear != 0)
                {
                    Cars[0].speed = (float)_usercurrentstatus.speed;
                    Cars[0].CalculateRPM();
                }
                break;
            case MessageTypes.Time:
                Debug.Log("Time sync received from peer. " + Opponent);
                JsonUtility.FromJsonOverwrite(message.message, _usertime);
                // The master answers the peer's own clock value plus 4 and starts in 4 s. The peer
                // waits until that value on its own clock; e.g. it sent 100, gets 104, and at
                // 100.3 waits 3.7 s. Both start about 4 s after the master replied.
                if (Network.CurrentLobby.Master == Network.Username)
                {
                    SendNetworkMessage(new UserTime(_usertime.time + 4.0f));
                    SendData();
                    StartCoroutine(StartGameInSeconds(4));
                    // Status relays begin when the race starts on each side.
                    Network.NextRelayUpdate = Time.time + 4.0f;
                }
                else
                {
                    StartCoroutine(StartGameInSeconds(_usertime.time - Time.time));
                    Network.NextRelayUpdate = _usertime.time;
                }
                break;
            case MessageTypes.UserFinish:
                JsonUtility.FromJsonOverwrite(message.message, _userfinish);
                Cars[0]._Finish = _userfinish.finish;
                Cars[0].OnlineWon = _userfinish.IsWon;
                Debug.Log("Opponent finish: " + _userfinish.finish);

                // A finish message ends the opponent car's own movement.
                Cars[0].keepContinue.enabled = true;
                Cars[0].enabled = false;
                break;
            case MessageTypes.ReRace:
                // A hidden rematch button means we already asked, so both sides agree and the
                // match starts with the loading panel; otherwise the request is shown and waits
                // for our click.
                if (!ScreenManager.Instance.UserRematch.gameObject.activeSelf)
                {
                    StartMatch(true);
                }
                else
                {
                    ScreenManager.Instance.OpponentRematch.text = ScreenManager.Instance.OnlineUsername.GetComponentInChildren<Text>(true).text + " wants to rematch.";
                }
                break;
        }
    }

    /// <summary>
    /// Waits up to 20 × 0.2 s = 4 s for Opponent to be set, then requests that user's picture from
    /// the Facebook Graph API and shows it as the opponent icon, or hides the icon on error.
    /// </summary>
    IEnumerator LoadFacebookImage()
    {
        for (int protection = 20; string.IsNullOrEmpty(Opponent) && protection > 0; protection--)
        {
            yield return new WaitForSeconds(0.2f);
        }

        string uri = "https://graph.facebook.com/" + Opponent + "/picture";
        Debug.Log(uri);
        UnityWebRequest webrequest = UnityWebRequestTexture.GetTexture(uri);
        yield return webrequest.SendWebRequest();
        Debug.Log(Opponent + " requesting image. ");
        Transform fbpiece = ScreenManager.Instance.OnlineUsername.transform.Find("icon");

        if (string.IsNullOrEmpty(webrequest.error))
        {
            fbpiece.gameObject.SetActive(true);
            Debug.Log("Facebook image received.");
            Texture2D texture2D = DownloadHandlerTexture.GetContent(webrequest);
            // The whole picture is used for the sprite.
            ScreenManager.Instance.OnlineUsername.transform.Find("icon").GetComponent<Image>().sprite = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f));
        }
        else
        {
            Debug.Log("Facebook image error: " + webrequest.error);
            fbpiece.gameObject.SetActive(false);
        }
        webrequest.Dispose();
    }

    /// <summary>
    /// Every message goes to the current Opponent as JSON made by JsonUtility.
    /// </summary>
    public static void SendNetworkMessage(object networkmessage)
    {
        Network.SendMessage(Opponent, JsonUtility.ToJson(networkmessage));
    }

    private void SendData()
    {
        SendNetworkMessage(new UserCarData(UserData.User.CarList[UserData.User.CurrentCar]));
    }
    /// <summary>
    /// Carries the player's selected car; IsCareerFinished is set on the data before it is sent.
    /// </summary>
    private class UserCarData : NetworkMessage
    {
        public UserData.Car CData;
        public UserCarData()
        {
        }
        public UserCarData(UserData.Car data)
        {
            Type = MessageTypes.CarData;
            CData = data;
            CData.IsCareerFinished = UserData.User.IsCareerFinished(data.CarId);
        }
    }

    /// <summary>
    /// Used by both sides of the clock sync; a negative wait, from a reply arriving late, yields
    /// for no time.
    /// </summary>
    IEnumerator StartGameInSeconds(float seconds)
    {
        Debug.Log("StartGameInSeconds()");
        yield return new WaitForSeconds(seconds);

        ScreenManager.Instance.PanelMatchFound.Open(false);
        StartGame(false);
    }

    /// <summary>
    /// Finish time in seconds rounded to 6 decimals, plus whether the sender finished while the
    /// other car was still racing.
    /// </summary>
    private class UserFinish : NetworkMessage
    {
        public double finish;
        public bool IsWon;
        public UserFinish()
        {
        }
        public UserFinish(double f, bool _IsWon)
        {
            Type = MessageTypes.UserFinish;
            finish = Math.Round(f, 6);
            IsWon = _IsWon;
        }
    }


    [System.Serializable]
    private class UserTime : NetworkMessage
    {
        public float time;

        public UserTime()
        {
        }
        public UserTime(float _time)
        {
            Type = MessageTypes.Time;
            time = _time;
        }
    }

    /// <summary>
    /// Carries the sender's Facebook display name, shown in place of the username.
    /// </summary>
    public class FacebookName : NetworkMessage
    {
        public string _Name;

        public FacebookName()
        {
        }
        public FacebookName(string name)
        {
            Type = MessageTypes.FacebookName;
            _Name = name;
        }
    }

    /// <summary>
    /// Position, elapsed time, speed and ping are rounded to 4 decimals before sending; gear is
    /// sent as is.
    /// </summary>
    private class UserCurrentStatus : NetworkMessage
    {
        public double distance;
        public double time;
        public int gear;
        public double speed;
        public double ping;

        public UserCurrentStatus()
        {
        }
        public UserCurrentStatus(float _distance, double _time, int _gear, float _speed, float _ping)
        {
            Type = MessageTypes.CurrentStatus;
            distance = Math.Round(_distance, 4);
            gear = _gear;
            speed = Math.Round(_speed, 4);
            time = Math.Round(_time, 4);
            ping = Math.Round(_ping, 4);
        }
    }

    /// <summary>
    /// Setting it also updates the payout label and its GEMS or COINS suffix from _PayoutType, so
    /// _PayoutType must be set first.
    /// </summary>
    public int RewardPayout
    {
        get
        {
            return _RewardPayout;
        }
        set
        {
            _RewardPayout = value;
            ScreenManager.Instance.Payout.AdditionalString = _PayoutType == RaceCosts.Cost.CostType.Diamond ? " GEMS" : " COINS";
            ScreenManager.Instance.Payout.text = value;
            Debug.Log("payout text: " + value);
        }
    }

    /// <summary>
    /// Credits gold for a Gold payout type and diamonds for any other.
    /// </summary>
    public void GetReward()
    {
        UserData.User.AddCurrency(_PayoutType == RaceCosts.Cost.CostType.Gold ? UserData.CurrencyTypes.Gold : UserData.CurrencyTypes.Diamond, _RewardPayout);
    }

    private RaceCosts.Cost.CostType _PayoutType;
    private int _RewardPayout;
    /// <summary>
    /// Invoked only when the player wins while a career race is active.
    /// </summary>
    public Action UserWin;

    /// <summary>
    /// Called once both cars are disabled. The lower finish time wins. Online or fake-online gives
    /// 20 XP, plus 20 more on a win; AI gives 10. A win adds 15 in both, so totals are 55 or 20
    /// online and 25 or 10 against AI.
    /// </summary>
    public IEnumerator CalculateWinner()
    {
        // Rebinds the rewarded-video callback to this race's payout boost.
        Advertisements.OnVideoWatched = VideoWatched;
        CurrentGameStatus = GameStatus.NotPlaying;
        Debug.Log("CalculateWinner (): opponent " + Cars[0]._Finish + " user: " + Cars[1]._Finish);

        bool WinnerIsUser = Cars[1]._Finish < Cars[0]._Finish;

        if (CurrentGameType == GameType.Online || CurrentGameType == GameType.FakeOnline)
        {
            _Challenges.MakeProgress(Challenges.Challenge.Type.CompleteXOnlineRaces, 1);
            UserData.User.AddCurrency(UserData.CurrencyTypes.XP, 20);

            if (WinnerIsUser)
            {
                _Challenges.MakeProgress(Challenges.Challenge.Type.WinXOnlineRaces, 1);
                UserData.User.AddCurrency(UserData.CurrencyTypes.XP, 20);
            }
        }
        else
        {
            UserData.User.AddCurrency(UserData.CurrencyTypes.XP, 10);
            _Challenges.MakeProgress(Challenges.Challenge.Type.CompleteXQuickRaces, 1);
        }

        if (WinnerIsUser)
        {
            UserData.User.AddCurrency(UserData.CurrencyTypes.XP, 15);
            _Challenges.MakeProgress(Challenges.Challenge.Type.WinXRacesWithYCar, 1, Cars[1].CData.Id);
        }

        ScreenManager.Instance.GearUpTutorial.Open(false);
        ScreenManager.Instance.PowerShift.Open(false);

        UserData.User._Records.CompletedAll++;
        StartCoroutine(UserData.User.CheckTenMatch(UserData.IsTutorial));

        // Makes the car id usable as an achievement key by removing spaces, slashes and dots; e.g.
        // "X 1.0/Y" becomes "X10Y".
        string CarIdWithoutSpacesOrPoints = Cars[1].CData.Id.Replace(" ", "").Replace("/", "").Replace(".", "");

        if (CurrentGameType != GameType.AI)
        {
            SocialInterface.IncreaseMultipleAchievement(new string[] { CarIdWithoutSpacesOrPoints + "OnlineRaces" });

            if (WinnerIsUser)
            {
                UserData.User._Records.WonOnline++;

                SocialInterface.IncreaseMultipleAchievement(new string[] { "Win", "OnlineRace" });

                SocialInterface.IncreaseMultipleAchievement(new string[] { CarIdWithoutSpacesOrPoints + "OnlineWins" });
            }
            else
                UserData.User._Records.LoseOnline++;


            UserData.User._Records.CompletedOnline++;

        }
        else
        {
            if (WinnerIsUser)
            {
                UserData.User._Records.Won++;
                SocialInterface.IncreaseMultipleAchievement(new string[] { "Win", "Races" }, "Online");

                SocialInterface.IncreaseMultipleAchievement(new string[] { CarIdWithoutSpacesOrPoints + "RaceWins" });
            }
            else
            {
                UserData.User._Records.Lose++;
            }
        }

        if (WinnerIsUser)
        {
            SocialInterface.IncreaseMultipleAchievement(new string[] { "Win", "st", "Race" }, "Online");
            SocialInterface.IncreaseMultipleAchievement(new string[] { CarIdWithoutSpacesOrPoints + "Wins" });
        }

        ScreenManager.Instance.UpdateOnlineRecord();

        UserData.User.Save();

        // The results panel opens after a one-second pause.
        yield return new WaitForSeconds(1.0f);

        if (fireworks != null)
        {
            StopCoroutine(fireworks);
        }
        ScreenManager.Instance.FireworkColorful.Open(false);

        foreach (GameCar x in Cars)
        {
            // Each car's engine sound object is destroyed here, so the cars must be loaded again
            // by StartGame before the next race.
            Destroy(x.EngineSound.gameObject);
        }

        // Race-again and the opponent's name and icon are shown only while still in the lobby with
        // the peer.
        ScreenManager.Instance.ObjectRaceAgainOnline.SetActive(Network.IsInLobby);
        ScreenManager.Instance.UserRematch.gameObject.SetActive(true);
        ScreenManager.Instance.OpponentRematch.text = "";
        ScreenManager.Instance.OpponentWaiting.transform.parent.gameObject.SetActive(false);
        ScreenManager.Instance.FinishTimeOpponent.text = Math.Round(Cars[0]._Finish, 6).ToString();
        ScreenManager.Instance.FinishTimeUser.text = Math.Round(Cars[1]._Finish, 6).ToString();

        if (Network.IsInLobby)
        {
            ScreenManager.Instance.OpponentName.gameObject.SetActive(true);
            ScreenManager.Instance.OpponentName.GetComponentInChildren<Text>(true).text = ScreenManager.Instance.OnlineUsername.GetComponentInChildren<Text>().text;
            Transform OnlineUsernameIcon = ScreenManager.Instance.OnlineUsername.transform.Find("icon");
            ScreenManager.Instance.OpponentName.Find("icon").gameObject.SetActive(OnlineUsernameIcon.gameObject.activeSelf);
            ScreenManager.Instance.OpponentName.Find("icon").GetComponent<Image>().sprite = OnlineUsernameIcon.GetComponent<Image>().sprite;
        }
        else
        {
            ScreenManager.Instance.OpponentName.gameObject.SetActive(false);
        }

        Color winColor;
        ColorUtility.TryParseHtmlString("#43b759", out winColor);
        ScreenManager.Instance.FinishTimeUser.color = WinnerIsUser ? winColor : Color.red;

        // Coin gesture cooldown: while Blocker[0] is above zero it counts down one per race. At
        // zero it shows when (CompletedAll - CurrentRaces) is a multiple of 3, then resets to 15;
        // e.g. 10 - 4 = 6 shows it.
        if (UserData.Blocker[0] <= 0)
        {
            if ((UserData.User._Records.CompletedAll - UserData.CurrentRaces) % 3 == 0)
            {
                ScreenManager.Instance.Gesture_Coins.SetActive(true);
                UserData.Blocker[0] = 15;
            }
        }
        else
        {
            UserData.Blocker[0]--;
        }

        // Same cooldown for the gem gesture at multiples of 5.
        if (UserData.Blocker[1] <= 0)
        {
            if ((UserData.User._Records.CompletedAll - UserData.CurrentRaces) % 5 == 0)
            {
                ScreenManager.Instance.Gesture_Gems.SetActive(true);
                UserData.Blocker[1] = 15;
            }
        }
        else
        {
            UserData.Blocker[1]--;
        }

        // Career rewards apply only to a career race the player won; losses and other races use
        // RaceCosts from the player's level, online flag and result.
        if (!Career.Active || !WinnerIsUser)
        {
            RaceCosts.GetCost(UserData.User.Currencies.Find(x => x.Type == UserData.CurrencyTypes.Level).Amount,
            CurrentGameType != GameType.AI, WinnerIsUser, out _RewardPayout, out _PayoutType);
        }
        else
        {
            _RewardPayout = Career.GetReward(out _PayoutType);
        }

        if (WinnerIsUser && Career.Active)
        {
            UserWin?.Invoke();
        }

        // Career mode is cleared after each race, so the next race is not a career one unless set
        // again.
        Career.Active = false;

        // Assigning through the property refreshes the payout label now that _PayoutType is known.
        RewardPayout = _RewardPayout;
        ScreenManager.Instance.PayoutCoin.SetActive(_PayoutType == RaceCosts.Cost.CostType.Gold);
        ScreenManager.Instance.PayoutDiamond.SetActive(_PayoutType == RaceCosts.Cost.CostType.Diamond);

        ScreenManager.Instance.MatchResultWin.SetActive(WinnerIsUser);
        ScreenManager.Instance.MatchResultLose.SetActive(!WinnerIsUser);

        ScreenManager.Instance.PanelRaceFinished.Open(true);
        ScreenManager.Instance.PanelGame.Open(false);

        ScreenManager.Instance.PayoutButton.SetActive(WinnerIsUser);

        SocialInterface.AddRecord(SocialInterface.LeaderboardTypes.OnlineRacesWon, UserData.User._Records.WonOnline);
        SocialInterface.AddRecord(SocialInterface.LeaderboardTypes.RacesWon, UserData.User._Records.Won);

        // Any race finished in the tutorial ends it.
        UserData.IsTutorial = false;
    }

    /// <summary>
    /// Raises the payout by 25% and hides the button so it can only be used once; e.g. 41 becomes
    /// 51.25, rounded to 51.
    /// </summary>
    void VideoWatched()
    {
        Debug.Log("Boost payout " + (RewardPayout * 1.25f));
        ScreenManager.Instance.PayoutButton.SetActive(false);
        RewardPayout = Mathf.RoundToInt(RewardPayout * 1.25f);
    }
}
