/*
 * Drives the garage screens through a Host using tap and drag commands, then checks the results in
 * UserData, Manager and the scene objects that Play.Named finds. Each test starts from
 * Play.StartInMenu, and some restart on the same profile file to check what was saved. Balances
 * are forced with Balance before a purchase, so the costs asserted are exact differences. Every
 * test ends by asserting that Engine.Errors is empty.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static UserData.CurrencyTypes;

/// <summary>The dealer, upgrades, gauge shop, dyno, scroll-snap pages and loading dots.</summary>
public class GarageTests
{
    /// <summary>
    /// Sets a balance to exactly amount by adding the gap from the current one. With 300 held,
    /// Balance(Gold, 1000) adds 700 and Balance(Gold, 100) adds -200.
    /// </summary>
    static void Balance(UserData.CurrencyTypes type, int amount) => UserData.User.AddCurrency(type, amount - Play.Amount(type));

    /// <summary>
    /// Dealer entries are named by car id without its slashes, because Transform.Find reads a slash
    /// as a step into a child. So "L1.5 G/K" is found as "L1.5 GK", the same name the tap commands
    /// use.
    /// </summary>
    static Transform Dealt(string id) => ScreenManager.Instance.DealerHolder.Find(id.Replace("/", ""));

    /// <summary>Drags the dealer list until the car's entry stands in the middle of the screen.</summary>
    static void Reach(Host host, string id)
    {
        // Drags by the gap between 960 and the entry's screen x, so an entry at x 1400 is dragged
        // by -440. The short run afterwards lets the list update which entries are active.
        host.Do("drag DealerView " + (int)(960 - Dealt(id).position.x));
        host.Run(0.1f);
    }

    static bool Owned(string id) => UserData.User.CarList.Exists(c => c.CarId == id);

    [Fact]
    public void DealerListsTheCatalogueUnlocksWithCoinsAndGemsAndSelectsTheMenuCar()
    {
        var host = Play.StartInMenu();
        int coins = Play.Amount(Gold), gems = Play.Amount(Diamond);
        host.Do("tap Dealer");
        host.Run(1);
        // UpdateCar is in the catalogue but has no dealer entry; every other car must appear in
        // catalogue order, labelled by its id.
        var ids = Manager.Instance._CarData.CData.CarList.Select(c => c.Id).Where(id => id != "UpdateCar");
        Assert.Equal(ids, ScreenManager.Instance.DealerHolder.Cast<Transform>().Select(t => t.GetComponentInChildren<Text>(true).text));
        // The current car's entry starts at this local x in the dealer view. The same value is
        // checked after another car is selected, so reopening the dealer centres on whichever car
        // is selected.
        Assert.Equal(287, Play.Named("DealerView").transform.InverseTransformPoint(Dealt("D1.5 A/T").position).x, 1);
        Assert.True(Dealt("D1.5 A/T").Find("select").gameObject.activeSelf);
        Assert.True(Dealt("L1.5 G/K").Find("unlock").gameObject.activeSelf);
        Assert.Equal("X500", Dealt("L1.5 G/K").Find("holder/cost").GetComponent<Text>().text);
        // Entries far from view are inactive until the list is dragged near them, as the checks
        // after Reach show.
        Assert.False(Dealt("D1.6 E/F").gameObject.activeSelf);

        host.Do("tap L1.5 GK/unlock");
        Reach(host, "D1.6 E/F");
        Assert.True(Dealt("D1.6 E/F").gameObject.activeSelf);
        Assert.False(Dealt("D1.5 A/T").gameObject.activeSelf);
        host.Do("tap D1.6 EF/unlock");
        // One coin unlock and one gem unlock: 500 coins, as the X500 label shows, and 15 gems.
        Assert.Equal((coins - 500, gems - 15), (Play.Amount(Gold), Play.Amount(Diamond)));
        Assert.True(Owned("L1.5 G/K") && Owned("D1.6 E/F"));
        Assert.False(Dealt("L1.5 G/K").Find("unlock").gameObject.activeSelf);
        // The run lets the coins label catch up before it is read.
        host.Run(1);
        Assert.Equal((coins - 500).ToString(), Play.Text("Coins"));

        var menuCar = ScreenManager.Instance.UserCar;
        var sound = menuCar.EngineSound;
        // Item 0 of car index 1, the car selected next, is set to level 3, so the Intake cost read
        // at the end follows the newly selected car.
        UserData.User.CarList[1].Items[0].Level = 3;
        Reach(host, "L1.5 G/K");
        host.Do("tap L1.5 GK/select");
        host.Run(0.1f);
        Assert.Equal(("L1.5 G/K", 1), (menuCar.CData.Id, UserData.User.CurrentCar));
        host.Do("tap CloseDealer");
        host.Do("tap Dealer");
        host.Run(1);
        Assert.Equal(287, Play.Named("DealerView").transform.InverseTransformPoint(Dealt("L1.5 G/K").position).x, 1);
        // The old engine sound object compares false, as a destroyed Unity object does, while the
        // menu car holds a new one set to the new car's limiter.
        Assert.False(sound);
        Assert.True(menuCar.EngineSound);
        Assert.Equal(menuCar.CData.Limiter, menuCar.EngineSound.maxRPMLimit);
        Assert.Equal("x2750", Play.Named("Intake").transform.Find("cost").GetComponent<Text>().text);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void PartsAreSwipedToAndBoughtAtTheListedCostForXpAndChallengeProgress()
    {
        var host = Play.StartInMenu();
        // A challenge to install five upgrades is stored and reloaded, so one purchase should read
        // as a fifth of it.
        PlayerPrefs.SetString("challenge0", JsonUtility.ToJson(new Challenges.Challenge(Challenges.Challenge.Type.InstallXUpgrades, 5)));
        Manager.Instance._Challenges.Load();
        Balance(Gold, 10000);
        int xp = Play.Amount(XP);
        host.Do("tap Upgrades");
        Assert.True(Play.Named("SwipeHint").activeSelf);
        // The hint shows until the part list is first dragged; a drag of -300 moves one part, to
        // index 1.
        host.Do("drag PartList -300");
        Assert.False(Play.Named("SwipeHint").activeSelf);
        Assert.Equal(1, Manager.Instance._Upgrades.snap.CurrentIndex);

        host.Do("tap UpgradeItem");
        Assert.Equal(2, UserData.User.CarList[0].Items[1].Level);
        // The upgrade costs 2500 coins, taking 10000 down to 7500, and gives 10 XP.
        Assert.Equal((7500, xp + 10), (Play.Amount(Gold), Play.Amount(XP)));
        Assert.Equal("x2750", Play.Named("Ignition").transform.Find("cost").GetComponent<Text>().text);
        // One install of five: 1 / 5 is 20 percent, shown with the percent sign first.
        Assert.Equal("%20", Play.Text("Challenge0Percent"));

        host.Do("tap CloseUpgrades");
        host.Do("tap Upgrades");
        // Reopening the upgrades resets the list to its first part.
        Assert.Equal(0, Manager.Instance._Upgrades.snap.CurrentIndex);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void GaugesBoughtWithGemsAreSelectedFreeKeptAcrossARestartAndShownInARace()
    {
        string profile = Play.NewProfile();
        var host = Play.StartInMenu(profile);
        Balance(Diamond, 14);
        host.Do("tap RPMColors/White");
        // White costs more than 14 gems, so the tap opens the gem shop and takes nothing.
        Assert.Equal(("GEM SHOP", 14), (ScreenManager.Instance.ShopHeader.text, Play.Amount(Diamond)));
        host.Do("tap CloseShop");
        Balance(Diamond, 200);
        Assert.True(Play.Named("GaugeSwipeHint").activeSelf);
        host.Do("drag GaugePages -300");
        Assert.False(Play.Named("GaugeSwipeHint").activeSelf);
        foreach (var button in new[] { "RPMColors/Blue", "RPMColors/Black", "RPMColors/Blue", "MPH", "SpeedColors/Red", "BuyVolt", "BuyBoost", "KMH", "MPH" })
            host.Do("tap " + button);
        // Nine taps but only six charges, leaving 75 gems: the repeated Blue and MPH taps only
        // reselect what was already bought.
        Assert.Equal(200 - 10 - 25 - 20 - 15 - 30 - 25, Play.Amount(Diamond));

        // Restarting on the same profile checks that the purchases and choices were saved.
        host = Play.StartInMenu(profile);
        Assert.True(Play.Named("MPH").transform.Find("current").gameObject.activeSelf);
        Assert.False(Play.Named("RPMColors").transform.Find("Blue/cost").gameObject.activeSelf);
        Assert.True(Play.Named("VoltUnlocked").activeSelf && Play.Named("BoostUnlocked").activeSelf);
        var speed = Play.Named("Speed").GetComponent<Text>();
        Assert.Equal((Color.red, new Color(0.2f, 0.4f, 1f)), (speed.color, ScreenManager.Instance.CurrentGear.color));

        Play.Tune(4);
        host.Do("tap QuickRace");
        host.Run(6);
        Assert.Equal(Manager.GameStatus.Started, Manager.CurrentGameStatus);
        Assert.Equal(Manager.Instance.Cars[1].speed * 0.6f, float.Parse(speed.text), 1.0);
        Assert.Equal("MPH", Play.Text("SpeedUnit"));
        Assert.True(speed.gameObject.activeInHierarchy && Play.Named("Boost").activeInHierarchy);
        // eulerAngles reports z in the range 0 to 360, so a rotation of -70.95 (22 × 3.225) reads
        // as 289.05.
        Assert.Equal(360 - 22 * 3.225f, Play.Named("BoostArrow").transform.rotation.eulerAngles.z, 1.0);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ADynoPullTakesTwoGemsPlotsTheCurveShowsTheHpAndCoastsDown()
    {
        var host = Play.StartInMenu();
        Play.DeclineVideoDeal(host);
        Balance(Diamond, 1);
        int coins = Play.Amount(Gold);
        host.Do("tap Dyno");
        host.Do("tap StartPull");
        // With 1 gem the pull is refused with a notice, and nothing is taken, not even after the
        // notice is closed.
        Assert.Equal(("Not enough gems!", 1), (ScreenManager.Instance.NotificationHeaderText.text, Play.Amount(Diamond)));
        host.Do("tap NotifOk");
        Assert.Equal(coins, Play.Amount(Gold));

        Balance(Diamond, 10);
        var roller = Play.Named("DynoRollerRear");
        // Before the pull the rear roller is active and unparented; closing the dyno hides it and
        // puts it back under the car's first wheel.
        Assert.True(roller.activeSelf && roller.transform.parent == null);
        host.Do("tap StartPull");
        // A pull takes two gems, 10 down to 8, and its button stays disabled until the car has
        // coasted down.
        Assert.Equal(8, Play.Amount(Diamond));
        var pull = Play.Named("StartPull").GetComponent<Button>();
        Assert.False(pull.interactable);
        var result = Play.Named("DynoResult");
        for (int i = 0; i < 3600 && !result.activeSelf; i++)
            host.Frame();
        var line = Play.Named("Line").GetComponent<LineRenderer>();
        var points = new Vector3[line.positionCount];
        line.GetPositions(points);
        Assert.True(points.Length > 20);
        // The plotted curve must hold more than 20 points and end below its peak.
        Assert.True(points.Max(p => p.y) > points.Last().y);

        var car = ScreenManager.Instance.UserCar.CData;
        // The expected figure is gear 2's SpeedPower times 100, truncated. The HP label first
        // shows only its first digit and the full figure half a second later.
        string hp = ((int)(car.GetGears[2].SpeedPower(car.GetGears.Count, 0) * 100)).ToString();
        Assert.Equal(hp.Substring(0, 1), Play.Text("HP"));
        host.Run(0.5f);
        Assert.Equal(hp, Play.Text("HP"));
        for (int i = 0; i < 3600 && !pull.interactable; i++)
            host.Frame();
        Assert.True(pull.interactable);

        host.Do("tap CloseDyno");
        Assert.False(roller.activeSelf);
        Assert.Equal(ScreenManager.Instance.UserCar.Wheels[0], roller.transform.parent);
        Assert.Equal(0, line.positionCount);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void PagesAreAddedFromTheTemplateDraggedAndTheLastRemoved()
    {
        var host = Play.StartInMenu();
        var pages = Play.Named("Pages").GetComponent<ScrollSnap>();
        // AddPage appends a clone of the NewPage template after the three built-in pages.
        host.Do("tap AddPage");
        Assert.Equal(new[] { "Page1", "Page2", "Page3", "NewPage(Clone)" }, pages.content.Cast<Transform>().Select(t => t.name));
        host.Do("drag Pages -300");
        host.Do("drag Pages -300");
        // Two drags of -300 move two pages, from index 0 to 2.
        Assert.Equal(2, pages.CurrentIndex);
        host.Do("tap RemovePage");
        host.Do("tap RemovePage");
        host.Run(1);
        // Two removals leave two pages, and the current index, which was 2, drops to 1, the last
        // page left.
        Assert.Equal(new[] { "Page1", "Page2" }, pages.content.Cast<Transform>().Select(t => t.name));
        Assert.Equal(1, pages.CurrentIndex);
        host.Do("drag Pages 300");
        Assert.Equal(0, pages.CurrentIndex);

        // The loading dots run on every opening of the loading panel.
        var loading = ScreenManager.Instance.PanelLoading;
        var label = loading.GetComponentInChildren<Text>(true);
        for (int i = 0; i < 2; i++)
        {
            loading.Open(true);
            host.Run(0.2f);
            // The text read at 0.2 seconds must differ from the text at 0.5 while keeping its
            // LOADING prefix.
            string dots = label.text;
            host.Run(0.3f);
            Assert.NotEqual(dots, label.text);
            Assert.StartsWith("LOADING", label.text);
            loading.Close();
        }
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void EachCostTypeUnlocksByItsRuleShortBalancesOpenTheShopAndPartsStopAtSeven()
    {
        string profile = Play.NewProfile();
        var host = Play.StartInMenu(profile);
        host.Do("tap Dealer");
        // One coin short of the 500 unlock opens the coin shop and spends nothing; 14 gems against
        // the 15 unlock does the same with the gem shop.
        Balance(Gold, 499);
        host.Do("tap L1.5 GK/unlock");
        Assert.Equal(("COIN SHOP", 499), (ScreenManager.Instance.ShopHeader.text, Play.Amount(Gold)));
        host.Do("tap CloseShop");
        Balance(Diamond, 14);
        Reach(host, "D1.6 E/F");
        host.Do("tap D1.6 EF/unlock");
        Assert.Equal(("GEM SHOP", 14), (ScreenManager.Instance.ShopHeader.text, Play.Amount(Diamond)));
        host.Do("tap CloseShop");
        Assert.False(Owned("L1.5 G/K") || Owned("D1.6 E/F"));

        // Level, challenge and days costs are thresholds, not payments. Too low a balance neither
        // unlocks the car nor opens a shop, and a balance of exactly the cost unlocks it and is
        // left unchanged.
        foreach (var (id, type) in new[] { ("D1.6 E/G", Level), ("D1.6 A/T", Challenge), ("L1.5 Z/F", DaysAfter) })
        {
            int cost = Manager.Instance._CarData.CData.CarList.Find(c => c.Id == id).ToUnlock.Amount;
            Reach(host, id);
            host.Do("tap " + id.Replace("/", "") + "/unlock");
            Assert.False(Owned(id) || ScreenManager.Instance.PanelShop.activeSelf);
            Balance(type, cost);
            host.Do("tap " + id.Replace("/", "") + "/unlock");
            Assert.True(Owned(id));
            Assert.Equal(cost, Play.Amount(type));
        }

        host.Run(1.5f);
        // Loaded only now, so the cars unlocked above don't count; the video unlock below makes it
        // 1 of 2, shown as %50.
        PlayerPrefs.SetString("challenge1", JsonUtility.ToJson(new Challenges.Challenge(Challenges.Challenge.Type.UnlockXCars, 2)));
        Manager.Instance._Challenges.Load();
        Reach(host, "L1.5 Z/E");
        host.Do("tap L1.5 ZE/unlock");
        // Each tap of a video unlock counts one watch: after two taps the label shows one left,
        // and the third tap unlocks the car.
        host.Do("tap L1.5 ZE/unlock");
        Assert.Equal("1", Dealt("L1.5 Z/E").Find("video/cost").GetComponent<Text>().text);
        Assert.False(Owned("L1.5 Z/E"));
        host.Do("tap L1.5 ZE/unlock");
        Assert.True(Owned("L1.5 Z/E"));
        Assert.Equal("%50", Play.Text("Challenge1Percent"));
        host.Run(1.5f);
        // Restarting on the profile checks that the video unlock was saved.
        host = Play.StartInMenu(profile);
        Assert.True(Owned("L1.5 Z/E"));

        host.Do("tap Upgrades");
        // From level 6, the first tap reaches level 7 for 3700 coins. The second tap charges
        // nothing and opens no shop, because parts stop at level 7.
        UserData.User.CarList[0].Items[0].Level = 6;
        Balance(Gold, 10000);
        host.Do("tap UpgradeItem");
        host.Do("tap UpgradeItem");
        Assert.Equal((7, 10000 - 3700), (UserData.User.CarList[0].Items[0].Level, Play.Amount(Gold)));
        Assert.False(ScreenManager.Instance.PanelShop.activeSelf);
        Balance(Diamond, 149);
        // Three drags reach the part at index 3, which is priced in gems. 149 is too few, so the
        // gem shop opens and the part's level stays 1.
        host.Do("drag PartList -300");
        host.Do("drag PartList -300");
        host.Do("drag PartList -300");
        host.Do("tap UpgradeItem");
        Assert.Equal(("GEM SHOP", 149, 1), (ScreenManager.Instance.ShopHeader.text, Play.Amount(Diamond), UserData.User.CarList[0].Items[3].Level));
        Assert.Empty(Engine.Errors);
    }
}
