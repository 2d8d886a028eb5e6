/*
 * Holds the pool of praise strings, starting with a single entry.
 */
using UnityEngine;

public class CheerfulWordsSO : ScriptableObject
{
    public string[] words = { "Nice!" };
}
