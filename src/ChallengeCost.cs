/*
 * Looks up coin and diamond costs for a challenge level from a table of twenty levels, using the
 * nearest listed level when there is no exact match.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ChallengeCost
{
    static List<Cost> List = new List<Cost>()
    {
        new Cost ( 1 , 200 , 20 ) ,         new Cost ( 2 , 210 , 21 ) ,         new Cost ( 3 , 225 , 22 ) ,         new Cost ( 4 , 250 , 23 ) ,
        new Cost ( 5 , 300 , 25 ) ,         new Cost ( 6 , 325 , 28 ) ,         new Cost ( 7 , 350 , 30 ) ,         new Cost ( 8 , 375 , 31 ) ,
        new Cost ( 9 , 400 , 32 ) ,         new Cost ( 10 , 415 , 33 ) ,         new Cost ( 11 , 425 , 34 ) ,         new Cost ( 12 , 450 , 35 ) ,
        new Cost ( 13 , 475 , 36 ) ,         new Cost ( 14 , 480 , 38 ) ,         new Cost ( 15 , 500 , 39 ) ,         new Cost ( 16 , 525 , 40 ) ,
        new Cost ( 17 , 530 , 41 ) ,         new Cost ( 18 , 550 , 42 ) ,         new Cost ( 19 , 560 , 43 ) ,         new Cost ( 20 , 575 , 45 )
    };

    /// <summary>
    /// Sorts the table by distance to Level and takes the first entry, and OrderBy keeps table
    /// order on ties. Level 25 yields level 20 (575 coins, 45 diamonds), and level 0 or below
    /// yields level 1 (200 coins, 20 diamonds).
    /// </summary>
    public static void GetCost(int Level, out int _cost , out int _gem)
    {
        Cost Out = List.OrderBy(x => Mathf.Abs(x.Level - Level)).ToList()[0];
        _cost = Out.Coins;
        _gem = Out.Diamond;
    }
    public class Cost
    {
        public int Level;
        public int Coins;
        public int Diamond;
        public Cost(int level, int coins , int diamond)
        {
            Level = level;
            Coins = coins;
            Diamond = diamond;
        }
    }
}
