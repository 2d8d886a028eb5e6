/*
 * Holds the coin amounts paid for pocketed balls, finished levels and collected coins.
 */
using UnityEngine;

public class RewardsSO : ScriptableObject
{
    [Header("Rewards")]
    public int ballInPocketReward = 20;
    public int levelCompletedReward = 20;
    public int coinValue = 1;
}
