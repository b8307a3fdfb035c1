/*
 * Pairs an integer threshold with multi-line description text that can be edited in the Unity
 * inspector.
 */
using System;
using UnityEngine;
using CyroRia.Characters;

namespace CyroRia.Compendium
{
    [Serializable]
    public struct DescriptionTier
    {
        public int Threshold;
        [TextArea] public string Description; // text for that tier
    }
}
