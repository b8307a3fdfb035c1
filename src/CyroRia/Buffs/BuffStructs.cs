/*
 * Serializable pairs that swap a base attack effect, or a base missile type, for an override of
 * the same kind.
 */
using UnityEngine;

namespace CyroRia.Buffs
{
    [System.Serializable]
    public struct AttackVFXOverride
    {
        public VFXEffect BaseEffect;
        public VFXEffect OverrideEffect;
    }

    [System.Serializable]
    public struct MissileVFXOverride
    {
        public MissileType BaseMissile;
        public MissileType OverrideMissile;
    }
}
