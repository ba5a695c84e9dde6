/*
 * Builds the car dealer list. Initialize clones a template child of DealerHolder once per car
 * except "UpdateCar", loads each car's look, wires its unlock and select buttons, then destroys
 * the template and calls Update. Unlocking spends gold or diamonds, only checks the amount for
 * other currencies, or for video cars shows a rewarded ad whose callback counts views. Update
 * refreshes every card: owned cars are bright with a select button; the rest are dimmed and show a
 * price, a requirement text or the videos left.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using System;

public class Dealer
{
    /// <summary>
    /// Car id of the last video unlock pressed; VideoWatched reads it, so only one pending video
    /// unlock is tracked at a time.
    /// </summary>
    private static string LastInteractedItem;
    public static void Initialize()
    {
        if (UserData.IsLoaded)
            return;

        foreach (CarData.Car car in Manager.Instance._CarData.CData.CarList)
        {

            if (car.Id == "UpdateCar")
                continue;

            // Child 0 is the template. Instantiate with a parent appends the clone as the last
            // child, so index 0 stays the template until it is destroyed after the loop.
            Transform item = ScreenManager.Instance.DealerHolder.GetChild(0);
            item = GameObject.Instantiate(item, ScreenManager.Instance.DealerHolder);
            item.gameObject.SetActive(true);
            item.name = car.Id;

            var gameCar = item.GetComponent<GameCar>();
            // GameCar is disabled so the card shows the car without its per-frame callbacks
            // running.
            gameCar.enabled = false;

            // Slashes are stripped because Transform.Find treats "/" as a path separator; Update
            // looks cards up by this same stripped name.
            item.name = car.Id.Replace("/", "");
            item.GetComponentInChildren<Text>(true).text = car.Id;


            Manager.Instance._CarData.LoadCar(ref gameCar, car.Id);

            item.Find("unlock").GetComponent<Button>().onClick.AddListener(() => {

                //if not bought with money than bought with adds
                if(car.ToUnlock.Type == UserData.CurrencyTypes.Videos)
                {
                    LastInteractedItem = car.Id;
                    Advertisements.OnVideoWatched = VideoWatched;
                    Advertisements.Instance.ShowRewardedAd();
                    return;
                }

                var cur = UserData.User.Currencies.Find(x => x.Type == car.ToUnlock.Type);
                // Requirement met: Gold and Diamond prices are subtracted, while Level, Challenge
                // or DaysAfter amounts act only as thresholds and are not spent.
                if (cur.Amount >= car.ToUnlock.Amount)
                {
                    Manager.Instance._Challenges.MakeProgress(Challenges.Challenge.Type.UnlockXCars, 1);
                    switch (car.ToUnlock.Type)
                    {
                        case UserData.CurrencyTypes.Gold:
                        case UserData.CurrencyTypes.Diamond:
                            UserData.User.AddCurrency(cur.Type, -car.ToUnlock.Amount);
                            break;
                    }
                    UserData.User.CarList.Add(new UserData.Car(car.Id));

                    bool isThatCar(CarData.Car x)
                    {
                        return x.Id == car.Id;
                    }
                    // Looks up the same car's data by id to load its engine sound into this card's
                    // GameCar.
                    Manager.Instance.StartCoroutine(CarData.LoadEngineSound(gameCar, Manager.Instance._CarData.CData.CarList.Find(isThatCar)));
                    Dealer.Update();
                    Manager.Instance._UserData.Save();

                    SocialInterface.IncreaseMultipleAchievement(new string[] { "Unlock", "Cars" });
                    SocialInterface.AddRecord(SocialInterface.LeaderboardTypes.CarsUnlocked, UserData.User.CarList.Count - 1);
                }
                else
                {
                    // Short of gold or diamonds opens the matching shop tab; other unmet
                    // requirements do nothing.
                    switch (car.ToUnlock.Type)
                    {
                        case UserData.CurrencyTypes.Gold:
                            ScreenManager.Instance.OpenShop("coins");
                            break;
                        case UserData.CurrencyTypes.Diamond:
                            ScreenManager.Instance.OpenShop("gems");
                            break;
                    }
                }
            });

            item.Find("select").GetComponent<Button>().onClick.AddListener(() =>
            {
                // Stores the car's index in the user's CarList as the current car, then refreshes
                // the user car and upgrade progress before loading the sound and saving.
                UserData.User.CurrentCar = UserData.User.CarList.FindIndex(x => x.CarId == car.Id);
                Manager.Instance._UserData.UpdateUserCar();
                Manager.Instance._Upgrades.UpdateProgress();

                bool isThatCar(CarData.Car x)
                {
                    return x.Id == car.Id;
                }
                Manager.Instance.StartCoroutine(CarData.LoadEngineSound(gameCar, Manager.Instance._CarData.CData.CarList.Find(isThatCar)));

                Manager.Instance._UserData.Save();
            });
        }

        // Removes the template so it does not show up as a card.
        GameObject.Destroy(ScreenManager.Instance.DealerHolder.GetChild(0).gameObject);

        Update();
    }

    private static void VideoWatched()
    {
        // Watched videos are counted per car in videoObjects; the record is created on the first
        // view.
        var vid = UserData.User.videoObjects.Find(x => x.Id == LastInteractedItem);
        if (vid == null)
        {
            vid = new UserData.VideoObject() { Id = LastInteractedItem };
            UserData.User.videoObjects.Add(vid);
        }
        vid.Value++;

        // Unlocks once views reach ToUnlock.Amount; for example, an amount of 3 needs three
        // completed ads. Update then hides the video panel for the owned car.
        if (vid.Value >= Manager.Instance._CarData.CData.CarList.Find(x => x.Id == LastInteractedItem).ToUnlock.Amount)
        {
            Manager.Instance._Challenges.MakeProgress(Challenges.Challenge.Type.UnlockXCars, 1);
            UserData.User.CarList.Add(new UserData.Car(LastInteractedItem));

            //increase Achievement - Unlock Cars
            SocialInterface.IncreaseMultipleAchievement(new string[] { "Unlock", "Cars" });
            //Leaderboard - Cars Unlocked
            SocialInterface.AddRecord(SocialInterface.LeaderboardTypes.CarsUnlocked, UserData.User.CarList.Count - 1);
        }
        Update();        
        Manager.Instance._UserData.Save();
    }

    public static void Update()
    {
        UnityEngine.Debug.Log("Dealer Update ()");
        var darkColor = new Color(0, 0, 0, 0.5f);

        foreach (CarData.Car car in Manager.Instance._CarData.CData.CarList)
        {
            if (car.Id == "UpdateCar")
                continue;

            // Cards are found by the stripped id set in Initialize, so Initialize must have built
            // them first.
            var gameCar = ScreenManager.Instance.DealerHolder.Find(car.Id.Replace("/", "")).GetComponent<GameCar>();
            var isBought = UserData.User.CarList.Find(x => x.CarId == car.Id) != null;

            // Owned cars show the back image in white; other cars drop it and get their layers
            // tinted half-transparent black.
            gameCar.ImageBack.enabled = isBought;

            gameCar.ImageFireFront.color = isBought ? Color.white : darkColor;
            gameCar.ImageTireBack.color = isBought ? Color.white : darkColor;
            gameCar.ImageBody.color = isBought ? Color.white : darkColor;

            gameCar.ImageBack.SetNativeSize();
            gameCar.ImageFireFront.SetNativeSize();
            gameCar.ImageTireBack.SetNativeSize();
            gameCar.ImageBody.SetNativeSize();

            gameCar.transform.Find("holder").Find("gold").gameObject.SetActive(!isBought && car.ToUnlock.Type == UserData.CurrencyTypes.Gold);
            gameCar.transform.Find("holder").Find("diamond").gameObject.SetActive(!isBought && car.ToUnlock.Type == UserData.CurrencyTypes.Diamond); 

            gameCar.transform.Find("unlock").gameObject.SetActive(!isBought);
            gameCar.transform.Find("select").gameObject.SetActive(isBought);
            gameCar.transform.Find("careerachieved").gameObject.SetActive(UserData.User.IsCareerFinished(car.Id));

            gameCar.transform.Find("video").gameObject.SetActive(!isBought && car.ToUnlock.Type == UserData.CurrencyTypes.Videos);
            // The price area shows for unowned non-video cars, and the video panel for unowned
            // video cars.
            gameCar.transform.Find("holder").gameObject.SetActive(!isBought && car.ToUnlock.Type != UserData.CurrencyTypes.Videos);

            switch (car.ToUnlock.Type)
            {
                case UserData.CurrencyTypes.Gold:
                case UserData.CurrencyTypes.Diamond:
                    gameCar.transform.Find("holder").Find("cost").GetComponent<Text>().text = "X" + car.ToUnlock.Amount;
                    break;
                case UserData.CurrencyTypes.Level:
                    gameCar.transform.Find("holder").Find("cost").GetComponent<Text>().text = "XP = " + car.ToUnlock.Amount;
                    break;
                case UserData.CurrencyTypes.Challenge:
                    // "\r\n" puts the count on its own line above the label.
                    gameCar.transform.Find("holder").Find("cost").GetComponent<Text>().text = car.ToUnlock.Amount + "\r\nCHALLENGES";
                    break;
                case UserData.CurrencyTypes.DaysAfter:
                    gameCar.transform.Find("holder").Find("cost").GetComponent<Text>().text = car.ToUnlock.Amount + "\r\nDAY PLAYING";
                    break;
                case UserData.CurrencyTypes.Videos:
                    
                    var videoPanel = gameCar.transform.Find("video");
                    var vid = UserData.User.videoObjects.Find(x => x.Id == car.Id);

                    var value = vid != null ? vid.Value : 0;

                    // Shows views remaining and the fill fraction: an amount of 5 with 2 watched
                    // gives "3" and 0.4.
                    videoPanel.Find("cost").GetComponent<Text>().text = (car.ToUnlock.Amount - value).ToString();
                    videoPanel.Find("fill").GetComponent<Filler>().fillAmount = (float)value / car.ToUnlock.Amount;
                    break;
            }
        }
    }
}
