/*
 * Counts kills of enemies flagged ContributesToDarkness and turns every StackEveryXKills of them
 * into a stack of stat bonuses on the owner. Each such non-boss kill also spawns a servitor
 * missile at the victim's head. A servitor carries level-scaled damage and, on hitting a target,
 * applies the configured damage-over-time debuff. Live servitors are kept in _activeServitors so
 * they follow the owner through teleports. GetStoredData and LoadStoredData save and restore the
 * kill count and the servitor count.
 */
using CyroRia.Audio;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using CyroRia.VFX;
namespace CyroRia.Skills
{
    public class S_Skill_Servitor : S_SkillInstance
    {
        S_DamageRange _baseDMG;
        S_DotInstance _baseDOT;
        private S_DamageRange _perLVLDMG;
        private S_DotInstance _perLVLDOT;
        S_Stat[] _statsPerStack;
        SO_BaseBuff _dotDebuff = null;
        int _currentKills = 0;
        int _stacksThreshold;

        /// <summary>
        /// Holds servitors that have been spawned and not yet hit; entries leave only through the
        /// OnHit handler.
        /// </summary>
        List<S_Servitor> _activeServitors;
        public S_Skill_Servitor(S_Character character, SO_SkillConfig_Servitor config, int desiredLevel) : base(character, config, desiredLevel)
        {
            _dotDebuff = config.DotDebuff;
            _currentKills = 0;
            _stacksThreshold = config.StackEveryXKills;
            _statsPerStack = config.StatsPerStack.CloneStats();
            _baseDMG = config.BaseDamage;
            _baseDOT = config.BaseDot;
            _perLVLDMG = config.PerLVLDamage;
            _perLVLDOT = config.PerLVLDot;
            _activeServitors = new List<S_Servitor>();
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();
            OwnerCharacter.OnEnemyKilled.AddListener(OnEnemyKilled);
            OwnerCharacter.OnTeleported.AddListener(OnOwnerTeleported);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();
            OwnerCharacter.OnEnemyKilled.RemoveListener(OnEnemyKilled);
            OwnerCharacter.OnTeleported.RemoveListener(OnOwnerTeleported);
        }

        /// <summary>
        /// Each servitor keeps its offset from the owner: one 2 units east of the old position ends
        /// up 2 units east of the new one.
        /// </summary>
        private void OnOwnerTeleported(Vector3 oldPosition, Vector3 newPosition)
        {
            for(int i = 0; i < _activeServitors.Count; i++)
            {
                Vector3 offset = _activeServitors[i].transform.position - oldPosition;
                _activeServitors[i].transform.position = newPosition + offset;
            }
        }

        private void OnEnemyKilled(S_Character target)
        {
            // Kills that do not contribute to darkness return here, so they neither count toward
            // stacks nor spawn a servitor.
            if(!(target as S_Character_EnemyBase).ContributesToDarkness)
                return;            

            int currentStacks = TotalStacks;
            _currentKills++;

            // Integer division gives whole stacks: with a threshold of 5, 12 kills give 2 stacks.
            // The threshold must be nonzero, since integer division by zero throws.
            SetTotalStacks(_currentKills / _stacksThreshold);

            // On a stack change the old total bonus is removed and the new one added, so the owner
            // carries exactly TotalStacks copies. Going from 2 to 3 stacks at 5 per stack removes
            // 10 and adds 15. The clones keep the _statsPerStack template unscaled.
            if(currentStacks != TotalStacks)
            {
                S_Stat[] statsPerStack = _statsPerStack.CloneStats();

                foreach (var item in statsPerStack)
                {
                    item.Amount *= currentStacks;
                }

                OwnerCharacter.Stats.RemoveStats(statsPerStack);

                statsPerStack = _statsPerStack.CloneStats();

                foreach (var item in statsPerStack)
                {
                    item.Amount *= TotalStacks;
                }

                OwnerCharacter.Stats.AddStats(statsPerStack);
            }

            if (target is S_Character_EnemyBase)
            {
                S_Character_EnemyBase characterBase = target as S_Character_EnemyBase;
                if (!characterBase.IsBoss)
                    SpawnServitor(characterBase.Head.position, characterBase.Head.forward, characterBase.Collider);
            }
        }

        private void SpawnServitor(Vector3 position, Vector3 forward, Collider ignoreCollider)
        {
            S_Servitor servitor = S_CombatManager.SpawnMissileAtLocation(MissileType.Servitor, position, forward, null, ignoreCollider) as S_Servitor;

            DamageFlag damageFlags = DamageFlag.Skill | DamageFlag.Projectile;

            // Damage here and the DoT below are fixed at spawn time from the owner's level at that
            // moment. The per-level values are multiplied by the level and added to the base.
            S_DamageRange skillDamage = _baseDMG + (_perLVLDMG * OwnerCharacter.Stats.Level);
            S_DamageRange[] scaledRange = OwnerCharacter.Stats.ScaleDamageWithStats(skillDamage, false, damageFlags);

            S_Damage newDamage = new S_Damage(OwnerCharacter, scaledRange, 0, OwnerCharacter.transform.position, true, damageFlags, this.SkillType);
            servitor.SetDamage(newDamage);

            S_DotInstance dotDmg = _baseDOT.Clone() + (_perLVLDOT * OwnerCharacter.Stats.Level);

            _activeServitors.Add(servitor);

            // A null target leaves the servitor tracked. Otherwise the servitor is dropped from
            // the list, and the debuff uses the dotDmg captured at spawn.
            servitor.OnHit.AddListener((target) =>
            {
                if(target == null)
                    return;

                _activeServitors.Remove(servitor);

                (_dotDebuff as SO_DamageDebuff).GetBuffInstance(SkillType,OwnerCharacter, target, dotDmg).ApplyBuff();
                S_VFXManager.PlayEffect(VFXEffect.NecrosisAura, target.Chest.position);
            });
        }

        /// <summary>
        /// Returns two entries in a fixed order, the kill count and then the number of servitors
        /// still alive; LoadStoredData reads them back by index.
        /// </summary>
        public override float[] GetStoredData()
        {
            return new float[] { _currentKills, _activeServitors.Count };
        }

        /// <summary>
        /// Adds the stack bonus for the restored count without removing any. Each saved servitor is
        /// respawned one unit from the owner in a random direction (Random.onUnitSphere). data
        /// needs at least two entries.
        /// </summary>
        public override void LoadStoredData(float[] data)
        {
            _currentKills = Mathf.RoundToInt(data[0]);
            SetTotalStacks(_currentKills / _stacksThreshold);

            S_Stat[] statsPerStack = _statsPerStack.CloneStats();

            foreach (var item in statsPerStack)
            {
                item.Amount *= TotalStacks;
            }

            OwnerCharacter.Stats.AddStats(statsPerStack);

            int count = Mathf.RoundToInt(data[1]);

            for(int i = 0; i < count; i++)
                SpawnServitor(OwnerCharacter.transform.position + Random.onUnitSphere, OwnerCharacter.transform.forward, null);
        }

        /// <summary>
        /// Returns three strings: damage, DoT and the total stack bonus percentage. Without bonuses
        /// or an owner they show base values; otherwise they show level-scaled and stat-scaled
        /// values. The percentage reads only the first per-stack stat.
        /// </summary>
        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            string[] variables = new string[3];
            if (!includeBonuses || OwnerCharacter == null)
            {
                variables[0] = _baseDMG.ToStringWithDamageType().ColorToNewLevel();
                variables[1] = _baseDOT.ToStringWithDamageType().ColorToNewLevel();
                variables[2] = (TotalStacks * _statsPerStack[0].Amount).FormatStringPercentage().ColorToNewLevel();
                return variables;
            }

            DamageFlag damageFlags = DamageFlag.Skill | DamageFlag.Projectile;
            S_DamageRange skillDamage = _baseDMG + (_perLVLDMG * OwnerCharacter.Stats.Level);
            S_DamageRange[] scaledRange = OwnerCharacter.Stats.ScaleDamageWithStats(skillDamage, false, damageFlags);

            variables[0] = scaledRange[0].ToStringWithDamageType().ColorToNewLevel();

            S_DotInstance dotDmg = _baseDOT.Clone() + (_perLVLDOT * OwnerCharacter.Stats.Level);
            S_DamageInstance instance = dotDmg.Damage;

            // Only the DoT amount is scaled, through the ref parameter, and is then written back
            // into dotDmg.
            OwnerCharacter.Stats.ScaleDotDamageInstance(ref instance, DamageFlag.Skill);

            dotDmg.Damage = instance;

            variables[1] = dotDmg.ToStringWithDamageType().ColorToNewLevel();
            variables[2] = (TotalStacks * _statsPerStack[0].Amount).FormatStringPercentage().ColorToNewLevel();

            return variables;
        }
    }
}
