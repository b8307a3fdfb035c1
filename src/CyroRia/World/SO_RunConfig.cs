/*
 * Asset holding run settings: the seed string for the first run, and a kill limit that defaults to
 * 50.
 */
using CyroRia.Characters;
using UnityEngine;

namespace CyroRia.World
{
    [CreateAssetMenu(fileName = "Run Config", menuName = "Config/Run Config", order = 5)]
    public class SO_RunConfig : ScriptableObject
    {
        public string FirstRunSeed;
        public int KillLimit = 50;
    }
}
