/*
 * Checks the tables and rules the game rests on without driving races: race payouts by level,
 * challenge rewards, gear speed and rpm conversions, gear setup from the catalogue, achievement
 * counting and levelling by XP.
 */
using System.Linq;
using GooglePlayGames;
using Xunit;

/// <summary>The tables and rules that the game rests on.</summary>
public class RulesTests
{
    [Fact]
    public void RaceCostsTakeTheNearestLevelAndPayOnlineWinsInGems()
    {
        // Arguments are level, online and won. Level 7 takes its nearest level's 55 coins for a
        // loss, and an online win at level 40 pays 35 gems. Level 0 still pays 5, and an online
        // loss pays nothing.
        RaceCosts.GetCost(1, false, true, out int cost, out var type);
        Assert.Equal((500, RaceCosts.Cost.CostType.Gold), (cost, type));
        RaceCosts.GetCost(7, false, false, out cost, out type);
        Assert.Equal((55, RaceCosts.Cost.CostType.Gold), (cost, type));
        RaceCosts.GetCost(40, true, true, out cost, out type);
        Assert.Equal((35, RaceCosts.Cost.CostType.Diamond), (cost, type));
        RaceCosts.GetCost(0, true, true, out cost, out type);
        Assert.Equal(5, cost);
        RaceCosts.GetCost(5, true, false, out cost, out type);
        Assert.Equal((0, RaceCosts.Cost.CostType.Diamond), (cost, type));
    }

    [Fact]
    public void ChallengeRewardsFollowTheLevelTable()
    {
        ChallengeCost.GetCost(3, out int coins, out int gems);
        Assert.Equal((225, 22), (coins, gems));
        // Level 99 takes the nearest table row, 575 coins and 45 gems.
        ChallengeCost.GetCost(99, out coins, out gems);
        Assert.Equal((575, 45), (coins, gems));
    }

    [Fact]
    public void GearsMapSpeedToRpmBothWaysAndCatalogueShiftsMoveThem()
    {
        var gear = new CarData.Car().GetGears[1];
        // With a red line of 8500, speed 65 maps to 6000 rpm and back again, compared to three
        // decimals.
        Assert.Equal(6000, gear.GetRPMAtSpeed(65, 8500), 3);
        Assert.Equal(65, gear.GetSpeedAtRPM(6000, 8500), 3);
        Assert.Equal(100, gear.GetModifiedTopSpeed(30), 3);

        var data = new CarData { CData = new CarData.Data() };
        var heavy = new CarData.Car { TopSpeed = 210, Mass = 1281 };
        data.CData.CarList.Add(heavy);
        // SetCarProperties derives the gears from top speed and mass. Here top speeds step up by
        // 30, 30, 40 and 30, while rpm power falls by 200, 200, 300 and 300.
        data.SetCarProperties();
        Assert.Equal(new[] { 67f, 97, 127, 167, 197 }, heavy.GetGears.Select(g => g.TopSpeed));
        Assert.Equal(new[] { 2119f, 1919, 1719, 1419, 1119 }, heavy.GetGears.Select(g => g.RPMPower));
    }

    [Fact]
    public void AchievementsCountByNameAndReportAtTheirNumber()
    {
        Play.Start();
        // The return value is how many achievements the words matched, so the unknown name gives
        // zero.
        Assert.Equal(2, SocialInterface.IncreaseMultipleAchievement(new[] { "Win", "Races" }, "Online"));
        Assert.Equal(2, SocialInterface.IncreaseMultipleAchievement(new[] { "Win", "st", "Race" }));
        Assert.Equal(0, SocialInterface.IncreaseMultipleAchievement(new[] { "NoSuchCar" }));
        Assert.Contains("ACHIEVEMENT_ID_WIN_1ST_RACE", PlayGamesPlatform.Instance.Achievements.Keys);
        // Four increments leave the five-win achievement unreported, and the fifth reports it.
        for (int i = 0; i < 4; i++)
            SocialInterface.IncreaseAchievement(SocialInterface.AchievementTypes.K24FKRaceWinsx5);
        Assert.DoesNotContain("ACHIEVEMENT_ID_K24FK_RACE_WINS", PlayGamesPlatform.Instance.Achievements.Keys);
        SocialInterface.IncreaseAchievement(SocialInterface.AchievementTypes.K24FKRaceWinsx5);
        Assert.Contains("ACHIEVEMENT_ID_K24FK_RACE_WINS", PlayGamesPlatform.Instance.Achievements.Keys);
    }

    [Fact]
    public void XpPastTheThresholdLevelsUp()
    {
        Play.Start();
        // 100 XP keeps level 1, and one more point levels up. XP goes back to zero and the
        // level-up notice shows.
        UserData.User.AddCurrency(UserData.CurrencyTypes.XP, 100);
        Assert.Equal(1, Play.Amount(UserData.CurrencyTypes.Level));
        UserData.User.AddCurrency(UserData.CurrencyTypes.XP, 1);
        Assert.Equal((2, 0), (Play.Amount(UserData.CurrencyTypes.Level), Play.Amount(UserData.CurrencyTypes.XP)));
        Assert.Equal("LEVEL UP", ScreenManager.Instance.NotificationHeaderText.text);
    }
}
