// Stand-in for UnityEngine's LayerMask: an int bit mask over a fixed layer table.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        // The project's layers: Unity's built-in ones and those the game names (see src/GameObjectLayers.cs).
        static readonly string[] names = new string[32];

        static LayerMask()
        {
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            names[6] = "Enemies";
            names[7] = "Player";
            names[8] = "Dead";
            names[9] = "Boss";
        }

        int m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(names, layerName);
    }
}
