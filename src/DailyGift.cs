/*
 * Builds one daily reward from a row of strings: the first gives the day, the rest give counts by
 * reward type.
 */
using System;
using UnityEngine;

[Serializable]
public class DailyGift
{
    public DailyRewardType giftType;
    public int day;
    public int rewardCount;

    public DailyGift (string[] words)
    {
        // The 1-based day is stored 0-based, and the first positive count picks the type:
        // {"3","0","50"} gives day 2, giftType 1, rewardCount 50.
        if (words[0] != null)
        {
            day = Int32.Parse(words[0]) - 1;

            for (int i = 1; i < words.Length; i++)
            {
                rewardCount = Int32.Parse(words[i]);
                if (rewardCount > 0)
                {
                    giftType = (DailyRewardType)(i - 1);
                    break;
                }
            }
        }
    }
}
