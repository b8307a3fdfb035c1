/*
 * Plain data carriers for two combat events, the damage a character took and an enemy's death,
 * plus the contracts that missile and trap objects implement to be set up, launched or planted.
 */
using CyroRia.Characters;
using UnityEngine;

namespace CyroRia.Combat
{
    public struct DamageReceivedData
    {
        public S_Character Character;
        public S_DamageInstance Damage;
        public EnemyType EnemyType;
        public SkillType SkillOwner;
        /// <summary>
        /// A DamageFlag bit mask, so one hit can carry several kinds at once, such as Skill |
        /// Projectile, which is 2 | 16 = 18.
        /// </summary>
        public DamageFlag Flags;
        public StatusEffect[] StatusEffects;
    }

    public struct EnemyDeathData
    {
        public EnemyType EnemyType;
        public SkillType KilledBySkill;
        public DamageType KilledByDamageType;
        public EnemyTags[] Tags;
        public StatusEffect[] StatusEffects;
        public bool AffectsKillLimit;
        public bool OneShot;
    }
}

namespace CyroRia.Combat
{
    public interface IMissile
    {
        void Init();
        void EnableAtLocation(Vector3 origin, Vector3 forwardDirection, Transform AttachToParent, Collider ignore);
        /// <summary>
        /// Launch has two overloads: one flies toward a fixed position and the other seeks a
        /// character. When projectileChain and range are omitted, both default to 0.
        /// </summary>
        void Launch(Vector3 origin, Vector3 targetPosition, Collider ignore, int projectileChain = 0, float range = 0);
        void Launch(Vector3 origin, S_Character seekTarget, Collider ignore, int projectileChain = 0, float range = 0);

        void SetDamage(S_Damage damage);
        void OnEnded();
        void Dispose();

        MissileType Type { get; }
        bool Available { get; }
        Transform Transform { get; }
    }
}

namespace CyroRia.Combat
{
    public interface ITrap
    {
        void Init();
        void Init(S_Character owner, SkillType ownerSkill);
        void Plant(S_Damage damage, Vector3 position, float radius, float tickRate, float maxLifetime, float lifetimeAfterHit, bool isActivated);
        /// <summary>
        /// Takes the same placement parameters as the other Plant, but carries an array of buffs in
        /// place of a damage payload.
        /// </summary>
        void Plant(CyroRia.Buffs.SO_BaseBuff[] buffs, Vector3 position, float radius, float tickRate, float maxLifetime, float lifetimeAfterHit, bool isActivated);

        bool Available { get; }
        Transform Transform { get; }
        bool Activated { get; }
        TrapEffectType EffectType { get; }
        TrapType TrapType { get; }
    }
}
