/*
 * Holds the player profile that is stored as JSON under the "uData" PlayerPrefs key and is reached
 * through the static User. Load reads that JSON, replaces it with a fresh profile when its Version
 * is below ReqVersion, gives a starter car and currencies on an empty car list, then wires the
 * currency event and pushes every currency to the UI. AddCurrency is the single path for changing
 * balances; it turns XP past NextLevel into a level up and schedules a save on each call. Save is
 * debounced through a coroutine on Manager, so bursts of changes produce one write. Nested types
 * keep race records and career progress per car, and each car's six upgrade items with levels 1 to
 * 7.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UserData
{
    public const float XPMod = 1;

    public const int ReqVersion = 2;
    public int Version = 0;
    public int CurrentCar = 0;
    public bool HasPurchasedTheGame = false;
    public bool InstagramInteracted = false;
    [NonSerialized]
    public Action<CurrencyTypes, int> OnCurrencyUpdate;

    public static UserData User;

    public static int CurrentRaces;
    public static bool IsTutorial = false;

    public bool IsCareerFinished(string carId)
    {
        // Career is counted as finished once progress reaches the last index of the car data list;
        // e.g. with 5 cars, progress 4 or more.
        return _Records.GetCareerProgress(carId) >= Manager.Instance._CarData.CData.CarList.Count - 1;
    }

    public void AddCurrency(CurrencyTypes type, int amount)
    {


        // A currency missing from the list is created at 0 so the Find calls below always get an
        // entry.
        if (Currencies.Find(x => x.Type == type) == null)
            Currencies.Add(new Currency(type, 0));



        if (type == CurrencyTypes.XP)
            amount = Mathf.RoundToInt(amount * XPMod);

        // Changes the existing entry in place; a negative amount, as used for purchases, lowers
        // the balance.
        Currencies.Find(x => x.Type == type).Amount += amount;

        // Listeners get the new total, not the change.
        OnCurrencyUpdate?.Invoke(type, Currencies.Find(x => x.Type == type).Amount);
        if (type == CurrencyTypes.XP)
        {
            // Leveling compares XP with NextLevel for the current level; e.g. at Level 1 XP must
            // exceed 100, at Level 4 it must exceed 800.
            if (Currencies.Find(x => x.Type == type).Amount > NextLevel)
            {
                // Recursion with Level skips the XP branch, so this adds exactly one level.
                AddCurrency(CurrencyTypes.Level, 1);

                // AI skill falls as the player levels: Level 2 gives 320 + 500 = 820, Level 3 and
                // above give 320.
                Manager.Instance.Cars[0].AISkill = 320 + Mathf.Max(1500 - Currencies.Find(x => x.Type == CurrencyTypes.Level).Amount * 500, 0);

                ScreenManager.Instance.OnNotifOk = null;
                ScreenManager.Instance.ShowNotification("LEVEL UP", "You have leveled up. Your Payouts have increased. Keep up the good work.");
                // XP resets to zero on level up, so any XP above the threshold is not carried into
                // the next level.
                Currencies.Find(x => x.Type == type).Amount = 0;
                // Adding zero XP sends the reset value to OnCurrencyUpdate listeners.
                AddCurrency(CurrencyTypes.XP, 0);
                Manager.Instance._Challenges.Load(true);
            }
        }
        // Saves the static User rather than this instance.
        User.Save();
    }

    /// <summary>
    /// Needs a Level entry in Currencies; e.g. Level 2 gives 2^1.5 * 100, about 282.8.
    /// </summary>
    public float NextLevel => Mathf.Pow(Currencies.Find(x => x.Type == CurrencyTypes.Level).Amount, 1.5f) * 100;

    public enum CurrencyTypes
    {
        Gold = 0,
        Diamond = 1,
        Challenge = 2,
        Level = 3,
        XP = 4,
        DaysAfter = 5,
        Videos = 6,
        /// <summary>
        /// Count is used as the number of currency types for the list capacity and for the loop in
        /// Load.
        /// </summary>
        Count = 7
    }

    [Serializable]
    public class Records
    {
        public int CompletedAll;
        public int CompletedOnline;
        public int Won;
        public int Lose;
        public int LoseOnline;
        public int WonOnline;

        [Serializable]
        public class Career
        {
            public string CarId;
            public int Progress;
        }
        public List<Career> CareerProgress = new List<Career>();

        public int GetCareerProgress(string carId = null)
        {
            // A null carId means the current car; a car with no entry yet reports 0.
            var career = CareerProgress.Find(x => x.CarId == (carId == null ? User.CarList[User.CurrentCar].CarId : carId));

            // Stored progress can exceed the number of cars, so the result is clamped to the car
            // data range.
            if (career != null)
                return Mathf.Clamp(career.Progress, 0, Manager.Instance._CarData.CData.CarList.Count - 1);

            return 0;
        }

        public void IncreaseCareerProgress(int Value = 1)
        {

            var career = CareerProgress.Find(x => x.CarId == User.CarList[User.CurrentCar].CarId);
            if (career == null)
            {
                career = new Career();
                career.CarId = User.CarList[User.CurrentCar].CarId;
                CareerProgress.Add(career);
            }

            // Progress is not capped here; the clamp happens only when read through
            // GetCareerProgress.
            career.Progress += Value;

            Debug.Log(career.CarId + " " + career.Progress);
            // Refreshes the non-serialized IsCareerFinished flag, which TotalUpgrade reads.
            User.CarList[User.CurrentCar].IsCareerFinished = User.IsCareerFinished(User.CarList[User.CurrentCar].CarId);
            Dealer.Update();


            User.Save();
        }
    }

    [Serializable]
    public class Currency
    {
        public CurrencyTypes Type;
        public int Amount;

        public Currency(CurrencyTypes _type, int _amount)
        {
            this.Type = _type;
            this.Amount = _amount;
        }
    }

    [Serializable]
    public class VideoObject
    {
        public string Id;
        public int Value;
    }

    [Serializable]
    public class Car
    {

        [NonSerialized]
        public bool IsCareerFinished = false;
        public string CarId;
        public Item[] Items = new Item[]
        {
           new Item(){Type = Item.ItemType.Intake  },
           new Item(){Type = Item.ItemType.Ignition  },
           new Item(){Type = Item.ItemType.Exhaust  },
           new Item(){Type = Item.ItemType.Turbo  },
           new Item(){Type = Item.ItemType.Tires  },
           new Item(){Type = Item.ItemType.Engine  },
        };
        public Car(string Id)
        {
            this.CarId = Id;
        }
        public int GetLevel(Item.ItemType type)
        {
            foreach (var item in Items)
            {
                if (item.Type == type)
                {
                    return item.Level;
                }
            }
            // A type with no matching item counts as Level 1, meaning no upgrades.
            return 1;
        }

        public int TotalUpgrade()
        {
            var Total = 0;
            foreach (var item in Items)
            {
                // Each level above 1 is worth 3 points, or 4 for Turbo; e.g. Turbo at Level 3 adds
                // 8 and Intake at Level 2 adds 3.
                Total += (item.Level - 1) * (item.Type == Item.ItemType.Turbo ? 4 : 3);
            }
            Debug.Log("Is career finished: " + IsCareerFinished);
            if (IsCareerFinished)
                Total += 20;
            return Total;
        }

        [Serializable]
        public class Item
        {
            public ItemType Type;
            public int Level = 1;
            /// <summary>
            /// Fraction of the maximum Level 7; e.g. Level 3 gives about 0.43.
            /// </summary>
            public float Progress => Level / 7f;
            public bool IncreaseLevel()
            {
                // Only Levels 1 to 6 can rise, so the clamp keeps the result within 1 to 7.
                if (Level <= 6)
                {
                    Level += 1;
                    Level = Mathf.Clamp(Level, 1, 7);
                    User.Save();
                    return true;
                }
                return false;
            }

            public enum ItemType
            {
                Intake,
                Engine,
                Exhaust,
                Turbo,
                Tires,
                Ignition,
                Last,
            }

        }
    }

    public List<Car> CarList = new List<Car>();
    public Records _Records = new Records();
    public List<VideoObject> videoObjects = new List<VideoObject>();
    /// <summary>
    /// Starts with six entries; Videos is not listed and is created by the zero-amount loop in
    /// Load.
    /// </summary>
    public List<Currency> Currencies = new List<Currency>((int)CurrencyTypes.Count) { new Currency(CurrencyTypes.Diamond, 0), new Currency(CurrencyTypes.Gold, 0), new Currency(CurrencyTypes.Challenge, 0), new Currency(CurrencyTypes.XP, 0), new Currency(CurrencyTypes.Level, 1), new Currency(CurrencyTypes.DaysAfter, 0) };
    public static int[] Blocker = new int[2];


    public static bool IsLoaded = false;
    public void Load()
    {
        AudioSource.PlayClipAtPoint(SoundManager.Instance.OpeningSound, Camera.main.transform.position, SoundManager.CurrentSoundVolume);
        // A missing key reads as "{}", which leaves Version at 0 and so falls through to a fresh
        // profile.
        User = JsonUtility.FromJson<UserData>(PlayerPrefs.GetString("uData", "{}"));

        Debug.Log(User.Currencies.Find(x => x.Type == CurrencyTypes.Level).Amount);

        if (User.Version < ReqVersion)
        {
            User = new UserData();
            User.Version = ReqVersion;
        }

        // An empty car list marks a first start: the starter car is added with 1000 Gold and 25
        // Diamond.
        if (User.CarList.Count == 0)
        {
            User.CarList.Add(new Car("D1.5 A/T"));
            User.AddCurrency(CurrencyTypes.Gold, 1000);
            User.AddCurrency(CurrencyTypes.Diamond, 25);

            firstStart = true;
        }

        // Snapshot of completed races at load, used by CheckTenMatch to count races within this
        // session.
        CurrentRaces = User._Records.CompletedAll;
        Career.Initialize();
        UpdateUserCar();

        Manager.Instance._Challenges.Initialize();
        Manager.Instance._Challenges.UpdateCompleted();
        // The handler is attached before the loop below so that each currency's current value
        // reaches the screen.
        User.OnCurrencyUpdate += ScreenManager.Instance.OnCurrencyUpdate;
        // Adding zero to every type from 0 to 6 creates any missing entry and raises
        // OnCurrencyUpdate for each.
        for (int i = 0; i < (int)UserData.CurrencyTypes.Count; i++)
        {
            User.AddCurrency((UserData.CurrencyTypes)i, 0);
        }

        Advertisements.Instance.Updater();
        ScreenManager.Instance.InstagramInteraction.gameObject.SetActive(!User.InstagramInteracted);

        ScreenManager.Instance.UpdateOnlineRecord();
    }




    public void UpdateUserCar()
    {
        Manager.Instance._CarData.LoadCar(ref ScreenManager.Instance.UserCar, User.CarList[User.CurrentCar].CarId, true, 1f, true, true);
        Career.Update();
    }


    public static bool firstStart = false;

    private Coroutine saving;
    public void Save()
    {
        // Each call cancels the pending save and restarts the one-second wait, so only a save with
        // no further call within that second writes.
        if (saving != null)
            Manager.Instance.StopCoroutine(saving);
        saving = Manager.Instance.StartCoroutine(SaveNow());
    }



    System.Collections.IEnumerator SaveNow()
    {
        yield return new WaitForSeconds(1);
        Debug.Log("Save ()");
        // Serializes the static User; OnCurrencyUpdate and the per-car IsCareerFinished flag are
        // marked NonSerialized and are not written.
        PlayerPrefs.SetString("uData", JsonUtility.ToJson(User));
    }








    public enum TenMatchType
    {
        Coin,
        Gem,
        VideoAd,
        Count
    }
    public TenMatchType _TenMatchType;
    public System.Collections.IEnumerator CheckTenMatch(bool IsTutorial)
    {
        // The count as this race left it: with races chained by RaceAgain, later ones move it on
        // before the menu is back.
        int completed = _Records.CompletedAll;
        while (ScreenManager.Instance.PanelMenu.activeSelf == false) yield return new WaitForEndOfFrame();

        if (IsTutorial == true)
        {
            ScreenManager.Instance.OnNotifOk = null;
            ScreenManager.Instance.ShowNotification("WELCOME", "Welcome to P2R Power Rev Racing. Here is your first car.");

        }

        if (User.HasPurchasedTheGame == false)
        {
            // Shows the remove-ads prompt to players who have not bought the game when races since
            // load are a multiple of 3, including 0; e.g. with CurrentRaces 12, at 12, 15 and 18.
            if (((completed - CurrentRaces) % 3) == 0)
            {
                ScreenManager.Instance.RemoveAdsAnimator.SetTrigger("Appear");
                Manager.Instance.StartCoroutine(HideRemoveAds());
            }
        }




        // Every tenth completed race shows one offer, and each offer shown rotates the next one:
        // Coin, then Gem, then VideoAd, then back to Coin.
        if (completed % 10 == 0)
        {
            switch (_TenMatchType)
            {

                case TenMatchType.Coin:
                    ScreenManager.Instance.OnNotifOk = Get_TenMatchCoin;
                    ScreenManager.Instance.ShowNotification("COIN SPECIAL", "A special just for you. 16,000 Coins for only $3.99.");
                    break;
                case TenMatchType.Gem:
                    ScreenManager.Instance.OnNotifOk = Get_TenMatchGem;
                    ScreenManager.Instance.ShowNotification("GEM SPECIAL", "Wow! Only $0.99 for 125 Gems. You earned this deal.");
                    break;
                case TenMatchType.VideoAd:
                    ScreenManager.Instance.OnNotifOk = Get_TenMatchVideo;
                    ScreenManager.Instance.ShowNotification("VIDEO DEAL", "Oh Yeah! This video will earn you 250 Coins & 2 Gems.");
                    break;
            }



            if (_TenMatchType == TenMatchType.VideoAd)
            {
                _TenMatchType = TenMatchType.Coin;
            }
            else
            {
                _TenMatchType++;
            }


        }


    }
    void VideoReward10Match()
    {
        User.AddCurrency(CurrencyTypes.Gold, 250);
        User.AddCurrency(CurrencyTypes.Diamond, 2);

    }

    System.Collections.IEnumerator HideRemoveAds()
    {
        // The remove-ads prompt is hidden eight seconds after it appears.
        yield return new WaitForSeconds(8);

        ScreenManager.Instance.RemoveAdsAnimator.SetTrigger("Disappear");
    }
    void Get_TenMatchCoin()
    {

        InAppPurchase.BuyProductID("p2r16000coins");
    }
    void Get_TenMatchGem()
    {

        InAppPurchase.BuyProductID("p2r125gems");
    }

    void Get_TenMatchVideo()
    {

        // The reward callback is set before the ad is shown, so VideoReward10Match is the handler
        // for this ad.
        Advertisements.OnVideoWatched = VideoReward10Match;

        Advertisements.Instance.ShowRewardedAd();
    }
}
