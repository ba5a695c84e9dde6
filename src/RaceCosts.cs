/*
 * Holds a per-level reward table and picks the payout for a finished race. GetCost finds the entry
 * whose level is nearest the requested one and returns its online (diamond) or AI (gold) amount.
 * TestCase walks levels and career steps and logs any zero reward.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Linq;
using static RaceCosts.Cost;

public class RaceCosts
{
    public class Cost
    {
        public enum CostType
        {
            Diamond,Gold
        }
        public int Level;
        public int WinOnline;
        public int WinAI;
        public int LoseAI;
        /// <summary>
        /// Parameter order is level, AI win, AI loss, online win, which differs from the field
        /// order; the list entries below follow the parameter order.
        /// </summary>
        public Cost(int _Level,int _WinAI,int _LoseAI,int _WinOnline)
        {
            Level = _Level;
            WinOnline = _WinOnline;
            WinAI = _WinAI;
            LoseAI = _LoseAI;
        }
    }

    public static List<Cost> List = new List<Cost>() {
        new Cost(1,500,25,5),
        new Cost(2,525,30,8),
        new Cost(3,550,35,10),
        new Cost(4,575,40,11),
        new Cost(5,600,45,12),
        new Cost(6,615,50,13),
        new Cost(7,625,55,15),
        new Cost(8,635,60,17),
        new Cost(9,650,61,20),
        new Cost(10,675,62,21),

        new Cost(11,700,63,22),
        new Cost(12,710,64,23),
        new Cost(13,720,65,24),
        new Cost(14,730,66,25),
        new Cost(15,745,67,27),
        new Cost(16,750,68,28),
        new Cost(17,775,69,30),
        new Cost(18,780,70,31),
        new Cost(19,800,71,32),
        new Cost(20,825,75,35),
};

    public static void GetCost(int Level,bool IsOnline,bool IsWon,out int Cost,out CostType CostType)
    {
        // Picks the nearest level by absolute difference, so levels below 1 use the level-1 row
        // and levels above 20 use the level-20 row, e.g. level 35 pays as level 20; OrderBy is
        // stable, so a tie keeps the earlier row.
        Cost closest = List.OrderBy(x => Mathf.Abs(x.Level - Level)).ToList()[0];
        Cost = 0;
        CostType = IsOnline ? CostType.Diamond : CostType.Gold;
        // Online races pay diamonds only on a win, and an online loss leaves Cost at 0; offline
        // races pay gold either way, e.g. level 3 gives 550 on a win and 35 on a loss.
        if (IsOnline)
        {
            if (IsWon)
            {
                Cost = closest.WinOnline;
            }
        }
        else
        {
            if (IsWon)
            {
                Cost = closest.WinAI;
            }
            else
            {
                Cost = closest.LoseAI;
            }
        }
    }

    public static void TestCase()
    {
        int Cost;
        CostType type = CostType.Diamond;

        for (int i = 1; i < 50; i++)
        {
            GetCost(i, false, true, out Cost, out type);
            if (Cost == 0)
                Debug.LogError("(won = true) 0 reward at " + i);

            GetCost(i, false, false, out Cost, out type);
            if (Cost == 0)
                Debug.LogError("(won = false) 0 reward at " + i);

            GetCost(i, true, true, out Cost, out type);
            if (Cost == 0)
                Debug.LogError("(online = true, won = true) 0 reward at " + i);
        }


        // Restarts the career at 0 and advances once per car, holding CurrentLevel at 54 once it
        // reaches 55.
        Career.CurrentLevel = 0;
        for (int i = 0; i < Career.CarList.Length; i++)
        {
            CostType t;
            int rew = Career.GetReward(out t);
            if (rew <= 0)
                Debug.Log("step " + i + " reward:" + rew);

            Career.CurrentLevel++;
            if (Career.CurrentLevel == 55)
                Career.CurrentLevel = 54;
            Career.AchieveCareer();
        }
    }
}
