/*
 * Asset listing an invasion's waves, which are played in array order.
 */
using UnityEngine;

namespace CyroRia.World
{
    [CreateAssetMenu(fileName = "Enemy Wave", menuName = "Enemies/Invasion Event", order = 0)]
    public class SO_InvasionDefinition : ScriptableObject
    {
        public SO_EnemyWave[] Waves;
    }
}
