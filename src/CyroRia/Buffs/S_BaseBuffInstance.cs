/*
 * Runtime state of one buff on one character, built from an SO_BaseBuff asset. The constructor
 * copies the asset, clones its stats and scales Duration by the caster's IncreasedSkillDuration
 * multiplier. ApplyBuff then registers the instance on the target according to BuffBehaviour, adds
 * its stats and starts its effect. Tick counts TimeLeft down and calls OnExpire, which runs
 * RemoveBuff and then raises OnExpired. RemoveBuff must take away exactly what ApplyBuff added, so
 * stacking buffs track their scaled stats separately.
 */
using UnityEngine;
using UnityEngine.Events;
using CyroRia.UI;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Skills;
using CyroRia.Stats;
using CyroRia.VFX;

namespace CyroRia.Buffs
{
    public class S_BaseBuffInstance : IDurable
    {
        /// <summary>
        /// Stack cap read by AddAndRefresh; zero lets stacks grow without limit.
        /// </summary>
        protected int maxStacks;
        public int CurrentStacks;

        public SkillType OwnerSkill { get; protected set; }
        public S_Character BuffCaster { get; protected set; }
        public S_Character BuffTarget { get; protected set; }
        public Sprite Icon { get; protected set; }
        public BuffType BuffType { get; protected set; }
        public StatusEffect StatusEffect { get; protected set; }
        public BuffBehaviour BuffBehaviour { get; protected set; }
        public float Duration { get; protected set; }
        public VFXEffect TargetVFX { get; protected set; }
        public VFXAnchor TargetVFXAnchor { get; protected set; }
        public S_Stat[] AppliedStats { get; protected set; }
        public float TimeLeft { get; protected set; }
        /// <summary>
        /// A zero duration reports 1; otherwise, for example, 2.5 seconds left of 10 gives 0.25.
        /// </summary>
        public float PercentRemaining { get { return Duration > 0 ? TimeLeft / Duration : 1f; } }
        public UnityEvent<S_BaseBuffInstance> OnExpired { get; protected set; }

        /// <summary>
        /// Stats actually added to the target by AddAndRefresh, equal to AppliedStats times
        /// CurrentStacks; kept so that removal subtracts exactly what was added.
        /// </summary>
        protected S_Stat[] currentStatsToApply;
        private IPoolableVFX _visualInstance;
        private const string IMMUNE = "UI/Immune";

        public S_BaseBuffInstance()
        {
            
        }

        public S_BaseBuffInstance(SO_BaseBuff config, SkillType OwnerSkill, S_Character BuffCaster, S_Character BuffTarget)
        {
            this.OwnerSkill = OwnerSkill;
            this.BuffCaster = BuffCaster;
            this.BuffTarget = BuffTarget;
            Icon = config.Icon;
            BuffType = config.BuffType;
            StatusEffect = config.StatusEffect;
            BuffBehaviour = config.BuffBehaviour;
            // Both arrays are cloned, so stack scaling or later changes never touch the asset or
            // each other.
            AppliedStats = config.AppliedStats.CloneStats();
            Duration = config.Duration;
            TargetVFX = config.TargetVFX;
            TargetVFXAnchor = config.TargetVFXAnchor;
            TimeLeft = Duration;
            CurrentStacks = 0;
            maxStacks = config.MaxStacks;
            currentStatsToApply = AppliedStats.CloneStats();
            OnExpired = new UnityEvent<S_BaseBuffInstance>();
            CalculateDurability();
        }

        /// <summary>
        /// Builds the copy from original, not from this, with a fresh event so listeners of the
        /// original never fire for the copy. The copy is a plain S_BaseBuffInstance, so subclass
        /// fields are not carried over.
        /// </summary>
        public S_BaseBuffInstance CopyForOtherTarget(S_BaseBuffInstance original, S_Character newTarget)
        {
            S_BaseBuffInstance copy = new S_BaseBuffInstance
            {
                BuffTarget = newTarget,                                 // Update target for the copy
                OwnerSkill = original.OwnerSkill,
                BuffCaster = original.BuffCaster,
                Icon = original.Icon,
                BuffType = original.BuffType,
                StatusEffect = original.StatusEffect,
                BuffBehaviour = original.BuffBehaviour,
                Duration = original.Duration,
                TargetVFX = original.TargetVFX,
                TargetVFXAnchor = original.TargetVFXAnchor,
                AppliedStats = original.AppliedStats.CloneStats(),      // Create a deep copy of AppliedStats
                currentStatsToApply = original.AppliedStats.CloneStats(),
                maxStacks = original.maxStacks,
                TimeLeft = Duration,                                    // Resets time
                CurrentStacks = 0,                                      // Reset stack count
                OnExpired = new UnityEvent<S_BaseBuffInstance>()        // New UnityEvent instance for the copy
            };

            return copy;
        }
        public void OverrideDuration(float newDuration, bool applyBuffDuration = true)
        {
            if (applyBuffDuration)
            {
                // Example: newDuration 15 with a multiplier of 1.2 sets both Duration and TimeLeft
                // to 18; with applyBuffDuration false, both become 15.
                float mult = BuffCaster.Stats.CalculateMultiplier(StatType.IncreasedSkillDuration);
                Duration = TimeLeft = newDuration * mult;
            }
            else
                Duration = TimeLeft = newDuration;
        }

        /// <summary>
        /// Only swaps the reference: stats already on the target stay there, and RemoveBuff removes
        /// whichever array is current, so call this before ApplyBuff.
        /// </summary>
        public void OverrideStats(S_Stat[] newStats)
        {
            AppliedStats = newStats;
        }

        public virtual void Tick(float deltaTime)
        {
            // Zero-length buffs never expire here and must be removed some other way.
            if (Duration < Mathf.Epsilon)
                return;

            TimeLeft -= deltaTime;
            if (TimeLeft <= 0)
                OnExpire();
        }

        public virtual void OnExpire()
        {
            // Removal runs before the event, so listeners see the target without this buff.
            RemoveBuff();
            OnExpired.Invoke(this);
        }

        public virtual void RefreshTimeLeft()
        {
            TimeLeft = Duration;
        }

        public virtual void ApplyBuff()
        {
            if(!BuffTarget.Alive)
            {
                return;
            }
            // A stun on an unstunnable target is refused with floating immune text, and nothing is
            // added.
            if(StatusEffect == StatusEffect.Stunned && BuffTarget.IsUnstunnable)
            {
                S_UI_FloatingDisplaysController.ShowTextMessage(BuffTarget.Head.position, IMMUNE.GetTranslation());
                return;
            }

            bool applied = false;
            switch (BuffBehaviour)
            {
                // Each application is its own entry with its own stats.
                case BuffBehaviour.AddStack:
                    BuffTarget.AddBuff(this);
                    applied = true;
                    if (AppliedStats != null)
                        BuffTarget.Stats.AddStats(AppliedStats);
                    break;
                case BuffBehaviour.RefreshDuration:
                    // An existing buff of this type only gets its timer reset; this instance is
                    // then dropped without stats or visuals.
                    if (BuffTarget.HasBuffOfType(BuffType))
                        BuffTarget.GetBuffOfType(BuffType).RefreshTimeLeft();
                    else
                    {
                        BuffTarget.AddBuff(this);
                        applied = true;

                        if (AppliedStats != null)
                            BuffTarget.Stats.AddStats(AppliedStats);
                    }
                    break;
                case BuffBehaviour.AddAndRefresh:
                    if (BuffTarget.HasBuffOfType(BuffType))
                    {
                        S_BaseBuffInstance instance = BuffTarget.GetBuffOfType(this.BuffType);
                        // Stacks grow until maxStacks, or without limit at zero. The old scaled
                        // stats come off and the rescaled ones go on: with a +10 stat, going from
                        // 2 to 3 stacks removes 20 and adds 30. At the cap, the same amount is
                        // re-added.
                        if (instance.CurrentStacks < maxStacks || maxStacks == 0)
                            instance.CurrentStacks++;
                        instance.BuffTarget.Stats.RemoveStats(instance.currentStatsToApply);
                        instance.ScaleAppliedStats();
                        instance.BuffTarget.Stats.AddStats(instance.currentStatsToApply);
                        instance.RefreshTimeLeft();
                    }
                    else
                    {
                        BuffTarget.AddBuff(this);
                        applied = true;

                        if (AppliedStats != null)
                            BuffTarget.Stats.AddStats(AppliedStats);

                        CurrentStacks++;
                    }
                    break;
                default:
                    applied = false;
                    break;
            }
            // The effect and the death listener are set up only when this instance was actually
            // added to the target.
            if(applied)
            {
                if (StatusEffect == StatusEffect.Unstunnable)
                {
                    BuffTarget.ClearAllBuffsWithStatusEffect(StatusEffect.Stunned);
                }
                ShowBuffVFX();
                BuffTarget.OnDeath.AddListener(RemoveBuffVFX);
            }
        }

        private void ScaleAppliedStats()
        {
            // Rebuilt from a fresh clone each time, so multiplications do not compound between
            // stack changes.
            currentStatsToApply = AppliedStats.CloneStats();
            foreach (var stat in currentStatsToApply)
            {
                stat.Amount *= CurrentStacks;
            }
        }

        public virtual void RemoveBuff()
        {
            BuffTarget.RemoveBuff(this);
            if (AppliedStats != null)
                BuffTarget.Stats.RemoveStats(this.BuffBehaviour == BuffBehaviour.AddAndRefresh ? currentStatsToApply : AppliedStats);
            RemoveBuffVFX();

            // An expiring freeze applies the Thawed buff, with the target as its own caster; on
            // bosses, its duration becomes 15 seconds scaled by the boss's own multiplier.
            if(BuffType == BuffType.Frozen)
            {
                S_BaseBuffInstance thawedInstance = S_CombatManager.GetBuffOfType(BuffType.Thawed).GetBuffInstance(SkillType.None, BuffTarget, BuffTarget);
                if (BuffTarget.IsBoss)
                    thawedInstance.OverrideDuration(15f);
                thawedInstance.ApplyBuff();
            }
        }

        protected virtual void ShowBuffVFX()
        {
            if (BuffTarget.CharacterVisuals != null)
            {
                S_BaseVisuals anchor = BuffTarget.CharacterVisuals.GetVFXAnchor(TargetVFXAnchor);
                if (anchor != null)
                {
                    _visualInstance = S_VFXManager.PlayEffect(TargetVFX, anchor.transform.position);
                }

                if (_visualInstance != null)
                {
                    _visualInstance.Transform.SetParent(anchor.transform);
                    // Parented so the effect follows the anchor, and turned to the anchor's
                    // heading flattened onto the ground: a forward of (0, 0.5, 1) becomes (0, 0,
                    // 1).
                    _visualInstance.Transform.forward = Vector3.ProjectOnPlane(anchor.transform.forward, Vector3.up).normalized;
                }
            }
        }

        protected virtual void RemoveBuffVFX()
        {
            if (_visualInstance != null)
            {
                _visualInstance.Stop();
                // Cleared so a later call, from RemoveBuff or the death listener, does not stop
                // the effect twice.
                _visualInstance = null;
            }
        }

        public virtual void CalculateDurability()
        {
            // Multiplies the current Duration, so each extra call compounds: 10 at 1.5 becomes 15,
            // then 22.5.
            Duration *= BuffCaster.Stats.CalculateMultiplier(StatType.IncreasedSkillDuration);
        }
    }
}
