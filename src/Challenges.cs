/*
 * Keeps two daily challenges, drawn at random from a fixed pool and stored as JSON in PlayerPrefs
 * under "challenge0" and "challenge1", with the time they were drawn under "challengedate".
 * Initialize loads or creates the pair and starts a once-per-second coroutine. That coroutine
 * shows the time left until 24 hours after that date, counts minutes of play, and draws a new pair
 * when the time runs out. Gameplay code reports events through MakeProgress, which advances
 * matching unfinished challenges, grants XP and a Challenge currency point for each completion,
 * and pays a level-based coin and gem reward once both are done. It then saves and redraws the UI
 * through Load(true).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Challenges : MonoBehaviour
{
    /// <summary>
    /// Display templates per type: GetName replaces %1 with RequiredCount and %2 with the
    /// upper-cased Target. Every Type value has an entry, so the lookup in GetName finds a template
    /// for each challenge in the pool.
    /// </summary>
    private Dictionary<Challenge.Type, string> ChallengeIds = new Dictionary<Challenge.Type, string>
    {
      { Challenge.Type.WinXOnlineRaces,      "WIN %1 ONLINE RACES"        },
      { Challenge.Type.CompleteXOnlineRaces, "COMPLETE %1 ONLINE RACES"   },
      { Challenge.Type.CompleteXQuickRaces,  "COMPLETE %1 QUICK RACES"    },
      { Challenge.Type.WinXRacesWithYCar,    "WIN %1 RACES WITH %2"       },
      { Challenge.Type.UnlockXCars,          "UNLOCK %1 CARS"             },
      { Challenge.Type.PlayGameForXMinutes,  "PLAY GAME FOR %1 MINUTES"   },
      { Challenge.Type.InstallXUpgrades,     "INSTALL %1 UPGRADES"        },
      { Challenge.Type.XPerfectShifts,       "%1 PERFECT SHIFTS"          },
      { Challenge.Type.InstallXYUpgrades,    "INSTALL %1 %2 UPGRADES"     }
    };

    /// <summary>
    /// Boundary index into ChallengeList. Slot 0 draws from indices 0..15 and slot 1 from 16 to the
    /// end. With the list as written, slot 0 gets online wins, online or quick race counts, or wins
    /// with a named car. Slot 1 gets car unlocks, play time, upgrades or perfect shifts.
    /// </summary>
    private const int split = 16;

    public Text ChallengesCompleted;
    /// <summary>
    /// Seconds ticked by Counter; every 60 ticks it credits one minute toward PlayGameForXMinutes.
    /// </summary>
    private int GameCounter;

    /// <summary>
    /// The two active challenges, indexed like the PlayerPrefs keys "challenge0"/"challenge1" and
    /// the Progress, ProgressText and ChallengeText arrays.
    /// </summary>
    private Challenge[] _generated = new Challenge[2];

    /// <summary>
    /// Serializable so JsonUtility writes and reads all four public fields, Progress included, when
    /// challenges are saved and loaded.
    /// </summary>
    [Serializable]
    public class Challenge
    {
        public Challenge.Type ChallengeType;
        public int RequiredCount;
        public string Target;
        public int Progress;

        /// <summary>
        /// X is the required count and Y the optional target, a car id or an upgrade item type
        /// name. Progress always starts at zero.
        /// </summary>
        public Challenge(Challenge.Type type, int X, string Y = null)
        {
            this.ChallengeType = type;
            this.RequiredCount = X;
            this.Target = Y;
            this.Progress = 0;
        }

        public enum Type
        {
            WinXOnlineRaces,
            CompleteXOnlineRaces,
            CompleteXQuickRaces,
            WinXRacesWithYCar,
            UnlockXCars,
            PlayGameForXMinutes,
            InstallXUpgrades,
            XPerfectShifts,
            InstallXYUpgrades
        }
    }

    /// <summary>
    /// Template pool. Generate stores a template as JSON and Load deserializes it into a new
    /// object, so progress never touches these shared entries. Order matters: the first 16 entries
    /// form the slot-0 pool defined by split.
    /// </summary>
    private static List<Challenge> ChallengeList = new List<Challenge>
    {
      { new Challenge(Challenge.Type.WinXOnlineRaces, 5) },
        { new Challenge(Challenge.Type.WinXOnlineRaces, 10) },
      { new Challenge(Challenge.Type.CompleteXOnlineRaces, 5) },
        { new Challenge(Challenge.Type.CompleteXOnlineRaces, 10) },
        { new Challenge(Challenge.Type.CompleteXOnlineRaces, 15) },
        { new Challenge(Challenge.Type.CompleteXOnlineRaces, 20) },
      { new Challenge(Challenge.Type.CompleteXQuickRaces, 5) },
        { new Challenge(Challenge.Type.CompleteXQuickRaces, 10) },
        { new Challenge(Challenge.Type.CompleteXQuickRaces, 15) },
        { new Challenge(Challenge.Type.CompleteXQuickRaces, 20) },
      { new Challenge(Challenge.Type.WinXRacesWithYCar, 5, "D1.5 A/T") },
        { new Challenge(Challenge.Type.WinXRacesWithYCar, 5, "B1.6 E/F") },
        { new Challenge(Challenge.Type.WinXRacesWithYCar, 5, "J4.0 U/A") },
        { new Challenge(Challenge.Type.WinXRacesWithYCar, 5, "B1.8 E/F") },
        { new Challenge(Challenge.Type.WinXRacesWithYCar, 5, "J3.5 E/K") },
        { new Challenge(Challenge.Type.WinXRacesWithYCar, 5, "N3.7 N/A") },
      { new Challenge(Challenge.Type.UnlockXCars, 2) },
      { new Challenge(Challenge.Type.PlayGameForXMinutes, 5) },
        { new Challenge(Challenge.Type.PlayGameForXMinutes, 10) },
        { new Challenge(Challenge.Type.PlayGameForXMinutes, 15) },
      { new Challenge(Challenge.Type.InstallXUpgrades, 5) },
        { new Challenge(Challenge.Type.InstallXUpgrades, 10) },
      { new Challenge(Challenge.Type.XPerfectShifts, 10) },
        { new Challenge(Challenge.Type.XPerfectShifts, 20) },
        { new Challenge(Challenge.Type.InstallXYUpgrades, 5, UserData.Car.Item.ItemType.Turbo.ToString()) },
        { new Challenge(Challenge.Type.InstallXYUpgrades, 5, UserData.Car.Item.ItemType.Engine.ToString()) },
        { new Challenge(Challenge.Type.InstallXYUpgrades, 5, UserData.Car.Item.ItemType.Exhaust.ToString()) },
        { new Challenge(Challenge.Type.InstallXYUpgrades, 5, UserData.Car.Item.ItemType.Ignition.ToString()) },
        { new Challenge(Challenge.Type.InstallXYUpgrades, 5, UserData.Car.Item.ItemType.Intake.ToString()) },
        { new Challenge(Challenge.Type.InstallXYUpgrades, 5, UserData.Car.Item.ItemType.Tires.ToString()) }
    };

    public void UpdateCompleted()
    {
        // Shows the user's Challenge currency, which MakeProgress raises by one for each completed
        // challenge.
        this.ChallengesCompleted.text = UserData.User.Currencies.Find(x => x.Type == UserData.CurrencyTypes.Challenge).Amount.ToString();
    }

    public void Initialize()
    {
        // Load fills _generated, reading the saved pair or generating one first. The counter must
        // start afterwards because MakeProgress indexes _generated.
        this.Load();
        this.StartCoroutine(this.Counter());
    }

    private void Generate()
    {
        // Clearing gettime makes Counter re-read "challengedate" on its next tick, so the 24-hour
        // countdown restarts from the new date.
        this.gettime = "";

        PlayerPrefs.SetString("challengedate", DateTime.Now.ToString());

        for ( var i = 0; i < 2; i++)
        {
            // Random.Range with int arguments excludes the upper bound. So i = 0 draws 0..15 and i
            // = 1 draws 16..Count-1. Only PlayerPrefs is written here; _generated stays unchanged
            // until the caller runs Load().
            PlayerPrefs.SetString("challenge" + i.ToString(), JsonUtility.ToJson(ChallengeList[UnityEngine.Random.Range(i == 0 ? 0 : split, i == 0 ? split : ChallengeList.Count)]));
            PlayerPrefs.Save();
        }
    }

    private void SaveChallenges()
    {
        for (var i = 0; i < 2; i++)
        {
            PlayerPrefs.SetString("challenge" + i.ToString(), JsonUtility.ToJson(_generated[i]));
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// With DontLoad true, PlayerPrefs is not read and the UI is only redrawn from _generated in
    /// memory. MakeProgress relies on this after changing progress.
    /// </summary>
    public void Load(bool DontLoad = false)
    {
        for (var i = 0; i < 2; i++)
        {
            if (!DontLoad)
            {
                // If either key is empty, both slots are regenerated and Load starts over. The
                // return stops this call so it does not keep going with stale data.
                if (String.IsNullOrEmpty(PlayerPrefs.GetString("challenge" + i.ToString())))
                {
                    Generate();
                    Load();
                    return;
                }
                _generated[i] = JsonUtility.FromJson<Challenge>(PlayerPrefs.GetString("challenge" + i.ToString()));
            }
            // Fill ratio is progress over required. For example, 3 of 5 gives 0.6, shown as "%60".
            // Every pool entry has a nonzero RequiredCount.
            Progress[i].fillAmount = (float)_generated[i].Progress / _generated[i].RequiredCount;
            ProgressText[i].text = "%" + Mathf.RoundToInt(Progress[i].fillAmount * 100);
            ChallengeText[i].text = GetName(_generated[i]);

            var coin = 0;
            var gem = 0;

            // The reward shown depends on the user's Level currency amount and is the same for
            // both slots.
            ChallengeCost.GetCost(UserData.User.Currencies.Find(x => x.Type == UserData.CurrencyTypes.Level).Amount, out coin, out gem);

            ScreenManager.Instance.ChallengeCoinReward.text = coin.ToString();
            ScreenManager.Instance.ChallengeGemReward.text = gem.ToString();
        }
    }

    private string GetName(Challenge challenge)
    {
        string s = ChallengeIds[challenge.ChallengeType].Replace("%1", challenge.RequiredCount.ToString());
        if (challenge.Target != null)
        {
            s = s.Replace("%2", challenge.Target.ToString().ToUpper());
        }
        return s;
    }

    private string gettime = "";

    private System.Collections.IEnumerator Counter()
    {
        while (true)
        {
            yield return new WaitForSeconds(1);
            if (String.IsNullOrEmpty(gettime))
            {
                // With no stored date the fallback is the current time, which gives a full 24
                // hours left.
                gettime = PlayerPrefs.GetString("challengedate", DateTime.Now.ToString());
            }
            DateTime t = DateTime.Parse(gettime);
            // Remaining time is the draw date plus 24 hours minus now. It turns negative once the
            // window has passed.
            var d = t.AddHours(24) - DateTime.Now;
            if (CounterText.isActiveAndEnabled)
            {
                // Parts are not zero-padded: 5 h 3 min 7 s shows as "5:3.7".
                CounterText.text = d.Hours + ":" + d.Minutes + "." + d.Seconds;
            }
            GameCounter++;
            if(GameCounter == 60)
            {
                GameCounter = 0;
                MakeProgress(Challenge.Type.PlayGameForXMinutes, 1);
            }
            // On expiry a new pair is drawn, which also writes a fresh date and clears gettime.
            // The pair is reloaded and one DaysAfter point is added, so this fires once per
            // 24-hour window while the game runs.
            if (d.TotalSeconds <= 0)
            {
                Generate();
                Load();
                UserData.User.AddCurrency(UserData.CurrencyTypes.DaysAfter, 1);
            }
        }
    }

    [SerializeField]
    private Text CounterText;

    /// <summary>
    /// A slot matches when it is unfinished, has the same type, and either has no target or a
    /// target exactly equal to the given one. Each matching slot advances by one.
    /// </summary>
    public void MakeProgress(Challenge.Type type, int count, string target = "")
    {
        // A null target matches nothing, but Load(true) below still redraws the UI.
        if(target != null) { 
            
            for (var i = 0; i < 2; i++)
            {
                if (_generated[i].RequiredCount > _generated[i].Progress && _generated[i].ChallengeType == type)
                    if (String.IsNullOrEmpty(_generated[i].Target) || target == _generated[i].Target)
                    {

                        _generated[i].Progress += 1;
                        // On reaching the required count the slot gets 50 XP, its progress is
                        // clamped, the Challenge currency rises by one, and the label refreshes.
                        if (_generated[i].RequiredCount <= _generated[i].Progress)
                        {
                            UserData.User.AddCurrency(UserData.CurrencyTypes.XP, 50);
                            _generated[i].Progress = _generated[i].RequiredCount;
                            UserData.User.Currencies.Find(x => x.Type == UserData.CurrencyTypes.Challenge).Amount += 1;
                            UpdateCompleted();
                            // Checks the other slot. The coin, gem and 100 XP reward is paid only
                            // when both are complete, so it is triggered by whichever challenge
                            // finishes second.
                            if (_generated[i == 0 ? 1 : 0].RequiredCount <= _generated[i == 0 ? 1 : 0].Progress)
                            {
                                var coin = 0;
                                var gem = 0;

                                ChallengeCost.GetCost(UserData.User.Currencies.Find(x => x.Type == UserData.CurrencyTypes.Level).Amount, out coin, out gem);

                                UserData.User.AddCurrency(UserData.CurrencyTypes.Gold, coin);
                                UserData.User.AddCurrency(UserData.CurrencyTypes.Diamond, gem);
                                UserData.User.AddCurrency(UserData.CurrencyTypes.XP, 100);

                                // The notification callback is cleared first, so dismissing it
                                // runs no handler set elsewhere.
                                ScreenManager.Instance.OnNotifOk = null;
                                ScreenManager.Instance.ShowNotification("A GREAT JOB", "You have completed challenge \"" + GetName(_generated[i]) + "\". You have earned " + coin + " Coins & " + gem + " Gems.");
                            }
                        }
                        // User data and both challenges are saved after every matching increment.
                        Manager.Instance._UserData.Save();
                        SaveChallenges();
                    }
            }
        }
        Load(true);
    }


    /// <summary>
    /// Per-slot UI arrays; Load indexes them 0 and 1, so each needs at least two entries.
    /// </summary>
    [SerializeField] public Image[] Progress;
    [SerializeField] public Text[] ProgressText;
    [SerializeField] public Text[] ChallengeText;
}
