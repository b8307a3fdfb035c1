/*
 * Region-specific fog settings. S_EnvironmentSettings selects the preset whose AssociatedRegion
 * matches the current world region, falling back to the one tagged WorldRegions.None, and writes
 * its fields to global shader parameters.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace CyroRia.Enviroment
{
    [CreateAssetMenu(fileName = "Environment Preset", menuName = "Enviroment/Environment Preset")]
    public class SO_EnvironmentPreset : ScriptableObject
    {
        [SerializeField]
        public WorldRegions AssociatedRegion;
        [SerializeField]
        public Color FogColor = Color.grey;
        [SerializeField]
        public float HeightFogStart = 1.7f;
        [SerializeField]
        public float HeightFogScale = 18f;
        [Range(1f, 5f)]
        [SerializeField]
        public float HeightFogPower = 1f;
        [Space()]
        [SerializeField]
        public float DistanceFogStart = -3f;
        [SerializeField]
        public float DistanceFogScale = 1f;
        [SerializeField]
        public float DistanceFogPower = 1f;
        [Space()]
        [SerializeField]
        public float FogDensity = .5f;
        /// <summary>
        /// Only the gradual blend reads this field; the instant update writes
        /// S_EnvironmentSettings' own FogDensity instead.
        /// </summary>
        [SerializeField]
        public float MaxFogDensity = 1f;
    }
}
