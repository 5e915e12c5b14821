/*
 * Rewards granted at song end: avatar, map completion coins and level-up coins.
 */
using System.Collections.Generic;
using Utils;

namespace WelsaRix
{
public class RewardsSongEnd
{
    public string avatarReward;
    public int mapCompletionCoin;
    public List<int> levelUpCoinList = new List<int>();
}
}
