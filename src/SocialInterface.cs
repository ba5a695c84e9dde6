/*
 * Tracks local achievement progress and reports it, along with leaderboard scores, through Unity's
 * Social API backed by Google Play Games. Start waits for user data, restores saved counters from
 * PlayerPrefs, wires the achievements and leaderboards buttons, activates and configures the
 * platform, then signs in; LoginResult continues startup. Gameplay code calls IncreaseAchievement
 * or IncreaseMultipleAchievement. These bump per-type counters, save them, and report 100% once a
 * counter reaches the target encoded in the achievement's enum name. Status text from each step is
 * appended to the static message string.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi.SavedGame;
using System;
using System.Text;
using UnityEngine.UI;

using System.Linq;
using GooglePlayGames.BasicApi;

public class SocialInterface : MonoBehaviour
{

    /// <summary>
    /// Wrapper so the counter list can go through JsonUtility, which needs a class root with
    /// serializable fields.
    /// </summary>
    [Serializable]
    public class UserAchievements
    {
        public List<Achievement> saved = new List<Achievement>();
    }

    /// <summary>
    /// Local count for one achievement type; only types that have been increased have an entry.
    /// </summary>
    [Serializable]
    public class Achievement
    {
        public AchievementTypes type;
        public int count;
    }
    private static UserAchievements userAchievements;
    /// <summary>
    /// Keys follow enum order 0..24, which LoginResult relies on when it indexes by casting a loop
    /// counter.
    /// </summary>
    public static Dictionary<AchievementTypes, string> Achievements = new Dictionary<AchievementTypes, string>
    {
        {AchievementTypes.Win1stRace ,"ACHIEVEMENT_ID_WIN_1ST_RACE" },
        {AchievementTypes.Win5Races ,"ACHIEVEMENT_ID_WIN_5_RACES" },
        {AchievementTypes.Win10Races ,"ACHIEVEMENT_ID_WIN_10_RACES" },
        { AchievementTypes.Win1stOnlineRace,"ACHIEVEMENT_ID_WIN_1ST_ONLINE_RACE"},
        {AchievementTypes.Win5OnlineRaces ,"ACHIEVEMENT_ID_WIN_5_ONLINE_RACES" },
        {AchievementTypes.Win10OnlineRaces,"ACHIEVEMENT_ID_WIN_10_ONLINE_RACES" },
        {AchievementTypes.Unlock5Cars,"ACHIEVEMENT_ID_UNLOCK_5_CARS" },
        {AchievementTypes.Unlock10Cars, "ACHIEVEMENT_ID_UNLOCK_10_CARS"},
        {AchievementTypes.Unlock20Cars,"ACHIEVEMENT_ID_UNLOCK_20_CARS" },
        {AchievementTypes.B16EFOnlineWinsx5,"ACHIEVEMENT_ID_B16EF_ONLINE_WINS" },
        {AchievementTypes.B17DAOnlineWinsx5,"ACHIEVEMENT_ID_B17DA_ONLINE_WINS" },
        {AchievementTypes.B18EGOnlineWinsx5,"ACHIEVEMENT_ID_B18EG_ONLINE_WINS" },
        {AchievementTypes.C35NAOnlineWinsx5,"ACHIEVEMENT_ID_C35NA_ONLINE_WINS" },
        {AchievementTypes.D16EGOnlineRacesx5,"ACHIEVEMENT_ID_D16EG_ONLINE_RACES" },
        {AchievementTypes.F22APRaceWinsx5,"ACHIEVEMENT_ID_F22AP_RACE_WINS" },
        {AchievementTypes.H22EJRaceWinsx5,"ACHIEVEMENT_ID_H22EJ_RACE_WINS" },
        {AchievementTypes.J35UAWinsx5,"ACHIEVEMENT_ID_J35UA_WINS" },
        {AchievementTypes.J37CGWinsx5,"ACHIEVEMENT_ID_J37CG_WINS" },
        {AchievementTypes.J40UAOnlineRacesx5,"ACHIEVEMENT_ID_J40UA_ONLINE_RACES" },
        {AchievementTypes.K20EFOnlineRacesx5,"ACHIEVEMENT_ID_K20EF_ONLINE_RACES" },
        {AchievementTypes.K23FKOnlineRacesx5,"ACHIEVEMENT_ID_K23FK_ONLINE_RACES" },
        {AchievementTypes.K24EPOnlineWinsx5,"ACHIEVEMENT_ID_K24EP_ONLINE_WINS" },
        {AchievementTypes.K24FKRaceWinsx5,"ACHIEVEMENT_ID_K24FK_RACE_WINS" },
        {AchievementTypes.L15ZFOnlineRacesx5,"ACHIEVEMENT_ID_L15ZF_ONLINE_RACES" },
        {AchievementTypes.N37NAOnlineRacesx5,"ACHIEVEMENT_ID_N37NA_ONLINE_RACES" },
    };

    public static Dictionary<LeaderboardTypes, string> Leaderboards = new Dictionary<LeaderboardTypes, string>
    {
        {LeaderboardTypes.RacesWon ,"LEADERBOARD_ID_RACES_WON" },
        { LeaderboardTypes.OnlineRacesWon,"LEADERBOARD_ID_ONLINE_RACES_WON"},
        {LeaderboardTypes.CarsUnlocked,"LEADERBOARD_ID_CARS_UNLOCKED" },
    };

    [SerializeField] Button button_achievements, button_leaderboards;

    /// <summary>
    /// Count must stay last because IncreaseMultipleAchievement loops up to it; the names also
    /// carry each achievement's target count, which IncreaseAchievement reads.
    /// </summary>
    public enum AchievementTypes
    {
        Win1stRace,
        Win5Races,
        Win10Races,

        Win1stOnlineRace,
        Win5OnlineRaces,
        Win10OnlineRaces,

        Unlock5Cars,
        Unlock10Cars,
        Unlock20Cars,

        B16EFOnlineWinsx5,
        B17DAOnlineWinsx5,
        B18EGOnlineWinsx5,
        C35NAOnlineWinsx5,
        D16EGOnlineRacesx5,
        F22APRaceWinsx5,
        H22EJRaceWinsx5,
        J35UAWinsx5,
        J37CGWinsx5,
        J40UAOnlineRacesx5,
        K20EFOnlineRacesx5,
        K23FKOnlineRacesx5,
        K24EPOnlineWinsx5,
        K24FKRaceWinsx5,
        L15ZFOnlineRacesx5,
        N37NAOnlineRacesx5,
        Count,
    }

    public enum LeaderboardTypes
    {
        RacesWon,
        OnlineRacesWon,
        CarsUnlocked
    }

    /// <summary>
    /// Calls IncreaseAchievement for each enum value whose name contains every string in prefix, is
    /// no longer than maxLength when that is non-zero, and does not contain notInclude when given;
    /// it returns how many matched. An empty prefix array matches every name. For example
    /// {"Win","Races"} with notInclude "Online" matches only Win5Races and Win10Races, since
    /// Win1stRace lacks "Races".
    /// </summary>
    public static int IncreaseMultipleAchievement(string[] prefix,string notInclude="",int maxLength = 0)
    {
        Debug.Log("Increase Multiple Achievements ()");
        foreach (string p in prefix)
            Debug.Log("Prefix: " + p);
        Debug.Log("Not include: " + notInclude);
        Debug.Log("Max Length:  " + maxLength);
        int count = 0;

        for (int i = 0; i< (int)AchievementTypes.Count; i++)
        {
            if (prefix.Length != 0)
            {
                bool next = false;

                foreach (string p in prefix)
                {
                    // One missing prefix is enough to skip this value.
                    if (!((AchievementTypes)i).ToString().Contains(p))
                        next = true;
                }

                if (next)
                    continue;
            }
            if (maxLength != 0)
            {
                if (((AchievementTypes)i).ToString().Length > maxLength)
                    continue;
            }

            if (!string.IsNullOrEmpty(notInclude))
            {
                if (((AchievementTypes)i).ToString().Contains(notInclude))
                    continue;
            }

            count++;

            Debug.Log("Achievement unlocked: " + (AchievementTypes)i);
            IncreaseAchievement((AchievementTypes)i);
        }
        return count;
    }

    /// <summary>
    /// Relies on Start having loaded userAchievements first. Adds a counter entry on first use,
    /// increments it, and reports completion each time the count is at or above the target; the
    /// whole list is saved to PlayerPrefs after every call.
    /// </summary>
    public static void IncreaseAchievement(AchievementTypes _type)
    {
        Achievement achi = userAchievements.saved.Find(x => x.type == _type);

        Debug.Log("Achievement Increase: " + _type);
        if (achi == null)
        {
            achi = new Achievement { type = _type };
            userAchievements.saved.Add(achi);
        }
        achi.count++;

        // The target comes from the digits in the name, taken after the 'x' when there is one:
        // B16EFOnlineWinsx5 gives 5 rather than 165, Win10Races gives 10, and Win1stRace gives 1.
        string s = achi.type.ToString();
        if (s.Contains('x'))
            s = achi.type.ToString().Split('x')[1];
        int amount = int.Parse(new string(s.Where(char.IsDigit).ToArray()));
        Debug.Log("Achievement count: " + achi.count + " required: " + amount);

        if (amount <= achi.count)
        {
            ProgressAchievement(achi.type);
        }

        PlayerPrefs.SetString("achievements", JsonUtility.ToJson(userAchievements));
    }


    IEnumerator Start()
    {


        // Polls every half second until UserData reports loaded; missing saved data falls back to
        // "{}", which gives an empty list.
        while (!UserData.IsLoaded)
            yield return new WaitForSeconds(.5f);
        userAchievements = JsonUtility.FromJson<UserAchievements>(PlayerPrefs.GetString("achievements","{}"));
        button_achievements.onClick.AddListener(() =>
        {
            Social.ShowAchievementsUI();
        });

        button_leaderboards.onClick.AddListener(() =>
        {
            Social.ShowLeaderboardUI();
        });

        // The platform is activated before Social.Active is used below, so authentication goes
        // through Play Games.
        PlayGamesPlatform.Activate();
        PlayGamesPlatform.InitializeInstance(new PlayGamesClientConfiguration
       .Builder().EnableSavedGames()
       .Build());


        while (!UserData.IsLoaded)
            yield return new WaitForSeconds(.5f);

        message += "LoggingIn";
        // LoginResult runs when sign-in completes, whether it succeeded or failed.
        Social.Active.Authenticate(Social.localUser, LoginResult);
    }

    static string message=""; 
    [SerializeField] GUISkin skin;

    Vector2 scrollPos;

    /// <summary>
    /// Calls every achievement family once per car, plus the general families, and appends the
    /// total matched to message; car ids have spaces, slashes and dots removed to match the enum
    /// names.
    /// </summary>
    public static void TestCase()
    {
        int count = 0;
        foreach (CarData.Car c in Manager.Instance._CarData.CData.CarList)
        {
            string id = c.Id.Replace(" ", "").Replace("/", "").Replace(".", "");
            count += IncreaseMultipleAchievement(new string[] { id + "OnlineRaces" });
            count += IncreaseMultipleAchievement(new string[] { id + "OnlineWins" });
            count += IncreaseMultipleAchievement(new string[] { id + "RaceWins" });
            count += IncreaseMultipleAchievement(new string[] { id + "Wins" });
        }

        count += IncreaseMultipleAchievement(new string[] { "Win", "OnlineRace" });
        count += IncreaseMultipleAchievement(new string[] { "Win", "Races" },notInclude:"Online");
        count += IncreaseMultipleAchievement(new string[] { "Win","st", "Race" });
        count += IncreaseMultipleAchievement(new string[] { "Unlock", "Cars" });

        message += "\r\n Test case: Total unlocked achievements: " + count;
    }

    /// <summary>
    /// Runs whatever the sign-in outcome: it hides the asset-load panel and, on a first start,
    /// begins a tutorial game. Only a successful sign-in goes on to register ids and load
    /// achievements.
    /// </summary>
    void LoginResult(bool result)
    {
        Debug.Log("LoginResult (): " + result.ToString());
        ScreenManager.Instance.PanelAssetLoad.SetActive(false);
        if (UserData.firstStart)
        {
            UserData.IsTutorial = true;
            Manager.Instance.StartGame(true);
        }

        if (!result)
            return;

        for (int i = 0; i < Achievements.Count; i++)
        {
            Social.CreateAchievement().id = Achievements[(AchievementTypes)i];
        }
        for (int i = 0; i < Leaderboards.Count; i++)
        {
            Social.CreateLeaderboard().id = Leaderboards[(LeaderboardTypes)i];
        }

        Social.LoadAchievements(GetAchi);
    }

    void GetAchi(IAchievement[] achievements)
    {
    }

    public static void ProgressAchievement(AchievementTypes type)
    {
        Debug.Log("Progress achievement: " + type);

        // Reports full progress (100) every time; message records the id used.
        message += "Open achievement: " + Achievements[type] + " with " + 100 + "\r\n";
        Social.ReportProgress(Achievements[type], 100, AchiResult);
    }

    static void AchiResult(bool value)
    {
        message += "Achievement result: " + value.ToString() + "\r\n";
    }

    /// <summary>
    /// Non-positive values are dropped without reporting.
    /// </summary>
    public static void AddRecord(LeaderboardTypes type, long val)
    {
        if (val <= 0)
            return;
        message += "Adding score to " + type + " " + Leaderboards[type] + "\r\n";
        Social.ReportScore(val,
                Leaderboards[type],
                BoardResult);
    }

    static void BoardResult(bool value)
    {
        message += "Leaderboard result: " + value.ToString() + "\r\n";
    }
}
