/*
 * Runs a fixed ladder of career races, each naming a car Id and a reward. Initialize clones one
 * tile per step into the career holder and refreshes the tiles whenever the career panel opens.
 * Update marks tiles locked, unlocked or achieved from the saved progress and scrolls to the
 * current one. A tile click goes through StartCareerRace, which sets Active and CurrentLevel for
 * GetReward; only when the current race is chosen does it register AchieveCareer as the win
 * callback that advances and saves progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Career
{
    /// <summary>
    /// Ladder order is race order: index i is "Race i+1" and unlocks once progress reaches i.
    /// Reward is an amount in the given currency, such as 410 gold for the second race.
    /// </summary>
    public static Step[] CarList = new Step[]
    { 
        new Step("D1.5 A/T", RaceCosts.Cost.CostType.Diamond, 5),
        new Step("L1.5 G/K", RaceCosts.Cost.CostType.Gold, 410),
        new Step("L1.5 Z/F", RaceCosts.Cost.CostType.Gold, 425),
        new Step("L1.5 Z/E", RaceCosts.Cost.CostType.Gold, 450),
        new Step("D1.6 E/F", RaceCosts.Cost.CostType.Gold, 475),
        new Step("D1.6 E/G", RaceCosts.Cost.CostType.Gold, 500),
        new Step("D1.6 A/T", RaceCosts.Cost.CostType.Gold, 505),
        new Step("B1.6 E/F", RaceCosts.Cost.CostType.Diamond, 8),
        new Step("B1.6 E/G", RaceCosts.Cost.CostType.Gold, 520),
        new Step("B1.6 E/K", RaceCosts.Cost.CostType.Gold, 525),
        new Step("B1.7 D/A", RaceCosts.Cost.CostType.Gold, 530),
        new Step("R1.8 F/N", RaceCosts.Cost.CostType.Gold, 540),
        new Step("B1.8 D/C", RaceCosts.Cost.CostType.Gold, 545),
        new Step("B1.8 E/F", RaceCosts.Cost.CostType.Gold, 555),
        new Step("B1.8 E/G", RaceCosts.Cost.CostType.Gold, 565),
        new Step("B1.8 E/K", RaceCosts.Cost.CostType.Diamond, 10),
        new Step("B2.0 D/C", RaceCosts.Cost.CostType.Gold, 585),
        new Step("R2.0 G/K", RaceCosts.Cost.CostType.Gold, 590),
        new Step("K2.0 D/C", RaceCosts.Cost.CostType.Gold, 600),
        new Step("K2.0 E/F", RaceCosts.Cost.CostType.Gold, 605),
        new Step("K2.0 E/G", RaceCosts.Cost.CostType.Gold, 610),
        new Step("K2.0 E/P", RaceCosts.Cost.CostType.Gold, 620),
        new Step("K2.0 F/D", RaceCosts.Cost.CostType.Gold, 625),
        new Step("K2.0 F/K", RaceCosts.Cost.CostType.Gold, 635),
        new Step("F2.0 A/P", RaceCosts.Cost.CostType.Gold, 640),
        new Step("F2.2 A/P", RaceCosts.Cost.CostType.Gold, 645),
        new Step("H2.2 B/B", RaceCosts.Cost.CostType.Gold, 650),
        new Step("H2.2 E/J", RaceCosts.Cost.CostType.Gold, 665),
        new Step("F2.3 C/G", RaceCosts.Cost.CostType.Gold, 670),
        new Step("H2.3 B/B", RaceCosts.Cost.CostType.Gold, 675),
        new Step("H2.3 E/K", RaceCosts.Cost.CostType.Diamond, 15),
        new Step("K2.3 F/K", RaceCosts.Cost.CostType.Gold, 695),
        new Step("K2.3 E/P", RaceCosts.Cost.CostType.Gold, 700),
        new Step("K2.4 D/C", RaceCosts.Cost.CostType.Gold, 705),
        new Step("K2.4 C/L", RaceCosts.Cost.CostType.Gold, 715),
        new Step("K2.4 E/G", RaceCosts.Cost.CostType.Gold, 725),
        new Step("K2.4 E/K", RaceCosts.Cost.CostType.Gold, 735),
        new Step("K2.4 E/P", RaceCosts.Cost.CostType.Diamond, 20),
        new Step("K2.4 C/M", RaceCosts.Cost.CostType.Gold, 750),
        new Step("K2.4 F/K", RaceCosts.Cost.CostType.Gold, 755),
        new Step("K2.7 D/C", RaceCosts.Cost.CostType.Gold, 760),
        new Step("J3.0 C/M", RaceCosts.Cost.CostType.Gold, 765),
        new Step("C3.0 N/A", RaceCosts.Cost.CostType.Gold, 775),
        new Step("J3.2 E/G", RaceCosts.Cost.CostType.Gold, 780),
        new Step("J3.2 Y/A", RaceCosts.Cost.CostType.Gold, 785),
        new Step("C3.2 N/A", RaceCosts.Cost.CostType.Gold, 800),
        new Step("C3.5 N/A", RaceCosts.Cost.CostType.Diamond, 25),
        new Step("J3.5 E/K", RaceCosts.Cost.CostType.Gold, 810),
        new Step("J3.5 U/A", RaceCosts.Cost.CostType.Gold, 815),
        new Step("N3.5 N/A", RaceCosts.Cost.CostType.Gold, 825),
        new Step("J3.7 C/G", RaceCosts.Cost.CostType.Gold, 830),
        new Step("J3.7 U/A", RaceCosts.Cost.CostType.Gold, 835),
        new Step("N3.7 N/A", RaceCosts.Cost.CostType.Diamond, 30),
        new Step("J4.0 U/A", RaceCosts.Cost.CostType.Gold, 850)
    };
    public struct Step
    {
        public string Id;
        public RaceCosts.Cost.CostType Type;
        public int Reward;

        public Step(string _Id, RaceCosts.Cost.CostType _Type, int _Reward)
        {
            Id = _Id;
            Type = _Type;
            Reward = _Reward;
        }
    }
    /// <summary>
    /// Set by StartCareerRace; nothing in this class clears it.
    /// </summary>
    public static bool Active = false;
    /// <summary>
    /// This is the index into CarList that GetReward reads, and it is set on every race start, even
    /// a refused one.
    /// </summary>
    public static int CurrentLevel = 0;

    /// <summary>
    /// Expects child 0 of careerHolder to be a template tile; clones are added after it, so step i
    /// lives at child i + 1, which Update and SnapToCurrent rely on.
    /// </summary>
    public static void Initialize()
    {
        Transform Tile = ScreenManager.Instance.careerHolder.GetChild(0);
        int index = 0;
        foreach (var step in CarList)
        {
            Transform newTile = UnityEngine.Object.Instantiate(Tile, ScreenManager.Instance.careerHolder);
            newTile.GetComponentInChildren<Text>(true).text = "Race " + (index + 1);
            newTile.gameObject.SetActive(true);
            // Copied into locals so that each listener captures its own Id and level instead of
            // values shared across iterations.
            var carId = step.Id;
            var level = index;
            newTile.GetComponentInChildren<Button>(true).onClick.AddListener(
                () => StartCareerRace(carId, level));
            index++;
        }

        // Tile states are recomputed every time the career panel opens.
        ScreenManager.Instance.careerPanel.onOpening.AddListener(() => Update());
    }
    public static void Update()
    {
        Debug.Log("Career Update ()");

        // With progress 3, races 1 to 4 are unlocked, races 1 to 3 are achieved, and race 4 is the
        // one left to win.
        for (int i = 0; i < CarList.Length; i++)
        {
            var item = ScreenManager.Instance.careerHolder.GetChild(i + 1);
            bool unlocked = i <= UserData.User._Records.GetCareerProgress();
            item.Find("unlocked").gameObject.SetActive(unlocked);
            item.Find("locked").gameObject.SetActive(!unlocked);
            item.Find("achieved").gameObject.SetActive(i < UserData.User._Records.GetCareerProgress());
        }
        SnapToCurrent();
    }

    /// <summary>
    /// SnapToCurrent and SmoothSnap share this target holder position, and a later snap overwrites
    /// it for any snap still running.
    /// </summary>
    static Vector2 anchoredPos;    
    private static void SnapToCurrent()
    {

        Debug.Log("Career Step: " + UserData.User._Records.GetCareerProgress());
        // Offset by one to skip the template child; a finished career stays on the last tile.
        RectTransform current = ScreenManager.Instance.careerHolder.GetChild(Mathf.Min(UserData.User._Records.GetCareerProgress() + 1, ScreenManager.Instance.careerHolder.childCount - 1)).GetComponent<RectTransform>();
        // Forces a layout pass so freshly created or resized tiles report their current positions
        // before they are measured.
        Canvas.ForceUpdateCanvases();

        // This is the offset between the holder and the target tile in the view's space, so moving
        // the holder by it brings the tile to the view origin. The x value is then kept as it is
        // and y is shifted by -70.
        anchoredPos = ScreenManager.Instance.carrerView.transform.InverseTransformPoint(ScreenManager.Instance.careerHolder.position)
            - ScreenManager.Instance.carrerView.transform.InverseTransformPoint(current.position);
        anchoredPos.x = ScreenManager.Instance.careerHolder.anchoredPosition.x;
        anchoredPos += new Vector2(0, -70);
        Manager.Instance.StartCoroutine(SmoothSnap());
    }

    /// <summary>
    /// Eases the holder toward the target for at most two seconds of fixed steps, since the counter
    /// drops by half of each step's time. Each step closes a fixedDeltaTime*10 share of the
    /// distance, for example 20% at a 0.02 step; once within 200 units it jumps to the target and
    /// stops.
    /// </summary>
    private static IEnumerator SmoothSnap()
    {
        float counter = 1;
        while (counter > 0)
        {
            yield return new WaitForFixedUpdate();
            counter -= Time.fixedDeltaTime / 2;

            if (Vector2.Distance( ScreenManager.Instance.careerHolder.anchoredPosition, anchoredPos ) > 200)
            {
                ScreenManager.Instance.careerHolder.anchoredPosition = Vector3.Lerp(ScreenManager.Instance.careerHolder.anchoredPosition, anchoredPos, Time.fixedDeltaTime *10    );
            }
            else
            {
                ScreenManager.Instance.careerHolder.anchoredPosition = anchoredPos;
                counter = 0;
            }
        }

    }

    /// <summary>
    /// Win callback for the current race: it advances progress by one, refreshes the tiles, saves,
    /// and then clears itself so one race advances progress only once.
    /// </summary>
    public static void AchieveCareer()
    {
        UserData.User._Records.IncreaseCareerProgress(1);

        Update();
        UserData.User.Save();

        Manager.Instance.UserWin = null;
    }

    /// <summary>
    /// Uses the CurrentLevel of the last started race, and the out parameter carries that step's
    /// currency.
    /// </summary>
    public static int GetReward(out RaceCosts.Cost.CostType Type)
    {
        Type = CarList[CurrentLevel].Type;
        return CarList[CurrentLevel].Reward;
    }

    /// <summary>
    /// Refuses levels beyond the saved progress. Replaying an earlier race clears the win callback
    /// so it awards no progress; only the race at the current progress gets AchieveCareer.
    /// </summary>
    static void StartCareerRace(string Id, int Level)
    {
        Active = true;
        CurrentLevel = Level;
        if (Level <= UserData.User._Records.GetCareerProgress())
        {
            if (Level == UserData.User._Records.GetCareerProgress())
            {
                Manager.Instance.UserWin = AchieveCareer;
            }
            else
                Manager.Instance.UserWin = null;
            Manager.Instance.StartGame(true, Id);
            Debug.Log("Career start race: level: " + Level + " Career step: " + UserData.User._Records.GetCareerProgress());
        }
        else
        {
            Debug.Log("Locked.");
        }
    }
}
