/*
 * Base asset for every buff: icon, type, status effect, stacking behaviour, duration, target
 * effect and anchor, stat changes and stack cap. GetBuffInstance turns it into a runtime
 * S_BaseBuffInstance, and subclasses override it to return their own instance type.
 */
using UnityEngine;
using UnityEngine.Events;
using CyroRia.Combat;
using CyroRia.Skills;
using CyroRia.Characters;
using CyroRia.VFX;
using CyroRia.Stats;
using CyroRia.UI;

namespace CyroRia.Buffs
{

    [System.Serializable]
    [CreateAssetMenu(fileName = "New Buff", menuName = "Buffs/Buff Config", order = 0)]
    public class SO_BaseBuff : ScriptableObject
    {
        [SerializeField] public Sprite Icon;
        [SerializeField] public BuffType BuffType;
        [SerializeField] public StatusEffect StatusEffect;
        [SerializeField] public BuffBehaviour BuffBehaviour;
        /// <summary>
        /// Below Mathf.Epsilon, Tick never expires the buff.
        /// </summary>
        [SerializeField] public float Duration;
        [SerializeField] public VFXEffect TargetVFX;
        [SerializeField] public VFXAnchor TargetVFXAnchor;
        [SerializeField] public S_Stat[] AppliedStats;
        /// <summary>
        /// Zero means no stack cap for AddAndRefresh.
        /// </summary>
        [SerializeField] public int MaxStacks;

        public virtual S_BaseBuffInstance GetBuffInstance(SkillType OwnerSkill, S_Character BuffCaster, S_Character BuffTarget)
        {
            return new S_BaseBuffInstance(this, OwnerSkill, BuffCaster, BuffTarget);
        }
    }
}
