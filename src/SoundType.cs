/*
 * Names the game's sound effects as enum values numbered from zero.
 */
using UnityEngine;

public enum SoundType
{
    coinCollected,
    strike,
    nextSublevel,
    winLevel,
    loseLevel,
    ballHit,
    cannonShot,
    ballInPocket
}
