/// <summary>
/// Unity stores enum fields as their integer value, so adding a member anywhere but the end shifts
/// every later value and changes what saved data and assets refer to. The same applies to every
/// plain enum in this file.
/// </summary>
public enum Rarity {None, Normal, Magic, Rare, Set, Unique}
public enum TrapEffectType { None, Dot, Buff}
public enum VerdalSpirits { Eagle, Bear, Wolf, Stag, Boar, Owl, Serpent, Spider, Fox, Hare, Lynx, Raven }
public enum SwingType { None, SwingRightToLeft, SwingLeftToRight, AreaHit, Stab, Shockwave}
/// <summary>
/// DontFire sits among real projectiles and has its own integer value. Add new missiles after
/// Rancor so existing values stay put.
/// </summary>
public enum MissileType { None, Arrow, Fireball, Frostbolt, Lightningbolt, Shadowbolt, MagicArrow, ThrowingAxe, Boulder, FireBomb, SlowTrap, GiantArrow, LightningBomb, ArcaneBomb, CausticBomb, MagicPebble, ArcaneSpherePebble, FireArrow, BrutalArrow, IceSpear, Rock, ThrowingDagger, DontFire, IstwanBolt, MagmaOrb, Servitor, ShadowBomb, Thorn, TentacleSpike, PulsarMissile, Rancor }
public enum TrapType { None, ToxicTrap, SlowTrap, EmberTrail, CausticBomb, MeteorLingeringBurn, FlameStrike }

/// <summary>
/// This is a bit mask, so one value can hold several weapon kinds. For example, Sword | Dagger = 3
/// and Bow | Wand = 192. None must stay 0 so that an empty mask tests as no weapon.
/// </summary>
[System.Flags]
public enum WeaponType
{
    None = 0,
    /// <summary>
    /// Each member needs its own single bit. Reusing a shift makes two types match each other in
    /// mask tests.
    /// </summary>
    Sword = 1 << 0,
    Dagger = 1 << 1,
    Axe = 1 << 2,
    Mace = 1 << 3,
    Spear = 1 << 4,
    Polearm = 1 << 5,
    Bow = 1 << 6,
    Wand = 1 << 7,
    Staff = 1 << 8
}

/// <summary>
/// This is a bit mask of wearable slots. Ring is 1 &lt;&lt; 6 = 64, and all seven bits together
/// give 127.
/// </summary>
[System.Flags]
public enum WearableType
{
    None = 0,
    Helmet = 1 << 0,
    Armor = 1 << 1,
    Gloves = 1 << 2,
    Boots = 1 << 3,
    Cape = 1 << 4,
    Necklace = 1 << 5,
    Ring = 1 << 6,
}

/// <summary>
/// The explicit values rise with proficiency, so they can be compared numerically as levels.
/// </summary>
public enum ProficiencyType
{
    NotProficient = 0,
    Proficient = 1,
    HighlyProficient = 2
}

public enum WeaponProficiency {
    None,
    Sword1H,
    Sword2H,
    Axe1H,
    Axe2H,
    Mace1H,
    Mace2H,
    Dagger,
    Spear,
    Polearm,
    Bow,
    Wand,
    Staff
}

public enum WorldRegions { None, Church, Settlement, Gutters, College, Estate, Forest, Foundry, Ministry, Mines, Fort, Circlet, GreatHall}
public enum RuinLevels { None, EnemiesHP, EnemiesDamage, EnemiesToElites, LessLoot, LessSkillsPerLevelUp, HigherShopPrices, StrongerElites, LessXP, HarderBosses, HarderDarkness }
public enum NPCCharacter { Anonymous, CursedCleric, Prophet, Archivist, KingsGuard }
public enum QuestItemType { None, DarkArtsScriptures, GaugedBeastEye, StarDust }

/// <summary>
/// Random is value 0, so a default or unset PlayerCharacter reads as Random, not as any real class.
/// </summary>
public enum PlayerCharacter { Random, Warrior, Archer, Elementalist, Archivist, KingsGuard, Wildheart, Warlock, Assassin, Paladin, Alchemist, Wizard }

/// <summary>
/// None is last here, not first, so the default value 0 is Attack.
/// </summary>
public enum TutorialTypes { Attack, Dash, TargetSelection, Block, None }

public enum WeaponSet { OneHanded, TwoHanded }

public enum KillCountSkillSpecifier { Irrelevant, SpecificSkill, SkillAcquired }
public enum KillCountWeaponSpecifier { Irrelevant, WhileWeaponBaseEquipped, WhileWeaponTypeEquipped }

/// <summary>
/// Position and Direction are separate vectors. Nothing here keeps Direction normalised.
/// </summary>
public struct Orientation
{
    public UnityEngine.Vector3 Position;
    public UnityEngine.Vector3 Direction;
}

public enum PerkType { Anchor, Minor, Major, Key }

/// <summary>
/// Prophecy cards are identified by integer value. Append new cards after LessonLearned rather than
/// sorting or renaming the ones already in the list.
/// </summary>
public enum ProphecyCardType
{
    None,
    BeginningOfTheEnd,
    ArrowForHire,
    WarlordsLament,
    Porcupine,
    CollectorOfHearts,
    Exterminator,
    ForbiddenKnowledge,
    SoldierOfLight,
    SkillsTear2,
    SkillsTear3,
    HundredManSlayer,
    Juggernaut,
    CorpseWalker,
    CrushingBlows,
    StandYourGround,
    SpotWeakness,
    Hellfire,
    HeartOfTheVolcano,
    PrisonOfOice,
    ChillingPresence,
    ColdDeath,
    ProfanedPractice,
    SeaOfVenom,
    Palewind,
    PiedPiper,
    PoisonTheHeadmaster,
    SeekerOfWisdom,
    BottledLightning,
    QuickAsTheWind,
    BurningBlood,
    Windfury,
    RagingWinds,
    MoltenRock,
    DeadlyPoison,
    Coldborn,
    FortressOfIce,
    BaneOfTheHusks,
    LostAndFound,
    ChillingStorm,
    WayForward,
    MercyKill,
    Retribution,
    QuiverRampage,
    OldDebts,
    Insight,
    Currator,
    Scholar,
    CarefullyPicked,
    BreakingChains,
    LessonInManers,
    Pathfinder,
    BlackDawn,
    GrimHarvest,
    DarkGates,
    ForbiddenGoods,
    CostlyWisdom,
    FutileTeachings,
    Graduation,
    Carnage,
    TheCulling,
    BoulderBreaker,
    TenThousandSteps,
    ArcanePurge,
    WhisperOfTheDead,
    DarkArts,
    FateWorseThanDeath,
    Untouchable,
    BlindingRage,
    Rosethorn,
    ThreadsOfFate,
    Repentance,
    Opulence,
    EyeOfTheBeast,
    StarsBelow,
    ScorchedEarth,
    InARush,
    ShadowRitual,
    LessonLearned
}

public enum ProphecyResetCondition { None, OnDamageTaken }

public enum ProphecyRewardType
{
    None,
    MaxSkillSlots,
    SkillAddedToPool,
    ItemAddedToPool,
    UpgradeSkills,
    PermanentStatBoost,
    DarknessCurseLimitIncrease,
    StartingCoinIncrease
}

public enum SpecificProphecyEventType
{
    DiscardItems,
    LevelUp,
    MaxOutSkills,
    HaveSkillsOfTheSameCategory,
    AcquireStrayStars,
    BuyItems,
    BuySkills,
    RemoveSkills,
    TravelDistance,
    ConsecutiveVictories,
    EquipNewItem,
    EnemyStatusEffectDuration
}

public enum StatCategory { General, Offense, Defense, Skills, Hidden }

/// <summary>
/// Members start at 1, so default(StatType) is 0, which is no named stat. Code can test for 0 to
/// spot an unset stat.
/// </summary>
public enum StatType
{
    HitPoints = 1,
    HitPointsRegeneration,
    CriticalStrikeChance,
    CriticalStrikeDamage,
    MovementSpeed,
    Armor,
    BonusPhysicalDamage,
    IncreasedPhysicalDamage,
    BonusKnockbackForce,
    IncreasedKnockbackForce,
    AttackSpeed,
    AttackRange,
    FireResistance,
    FrostResistance,
    LightningResistance,
    DecayResistance,
    MagicResistance,
    BonusFireDamage,
    IncreasedFireDamage,
    BonusFrostDamage,
    IncreasedFrostDamage,
    BonusLightningDamage,
    IncreasedLightningDamage,
    BonusDecayDamage,
    IncreasedDecayDamage,
    BonusMagicDamage,
    IncreasedMagicDamage,
    IncreasedDamageTaken,
    IncreasedSkillRange,
    KnockbackResistance,
    IncreasedProcChance,
    BlockForce,
    DamageToBurningEnemies,
    DamageToBlindedEnemies,
    DamageToBleedingEnemies,
    IncreasedSkillDamage,
    MagicBlockForce,
    Thorns,
    PhysicalDamagePerLevel,
    LifeGainPerHit,
    MeleeAttackerKnockback,
    AllSkills,
    SkillGroup,
    SpecificSkill,
    IncreasedElementalDamage,
    IncreasedSkillDuration,
    AllResistances,
    PoisonousAttacks,
    ChillingAttacks,
    DamageToChilledEnemies,
    DamageToBeasts,
    DamageToHusks,
    DamageToBosses,
    FrostDamagePerLevel,
    IncreasedItemQuantity,
    IncreasedItemQuality,
    HitPointsPercentage,
    CooldownReduction,
    DodgeChance,
    ProjectilesChain,
    DashCount,
    DashRange,
    DashCooldown,
    Rerolls,
    Banishes,
    ProjectileDamage,
    ArmorPenetration,
    IncreasedDamageDealt,
    BonusXPPerKill,
    DamageTakenPerKill,
    DarknessLimitBonus,
    IncreasedDarknessGain,
    BonusHealOnLevelUp,
    Poise,
    PoiseRecovery,
    BonusPoiseDamage,
    IncreasedDamageOverTime,
    ChanceToBlindEnemies,
    BurningAttacks,
    /// <summary>
    /// New stats go after ChanceToBleed. Inserting one earlier renumbers every following stat.
    /// </summary>
    ChanceToBleed
}

/// <summary>
/// None is 0, so a default StatusEffect means no effect.
/// </summary>
public enum StatusEffect { None, Burning, Chilled, Poisoned, Frozen, Shrouded, Stunned, Blind, Bleeding, Slowed, Shocked, Exposed, Thawed, Weak, Unstunnable }

public enum TimedProphecyEventType { KillEnemies, DealDamage, StatusEffectApplied, OpenChest }

public enum VFXAnchor { None, Weapon, OwnerOverhead, OwnerHead, OwnerChest, OwnerRightHand, OwnerLeftHand, OwnerFeet }

/// <summary>
/// Effects are looked up by this value, and new ones belong at the end after Slowed.
/// </summary>
public enum VFXEffect
{
    None,
    BloodSplatterRegular,
    SlashSweep,
    SelectionCircle,
    AreaStrike,
    StabAttack,
    Meteor,
    PlagueBreath,
    DragonsBreath,
    ShieldBash,
    FireNova,
    FrostNova,
    LightningNova,
    Tornado,
    Windfury,
    HowlingIce,
    ThundergodsWrath,
    ChainLightning,
    SwirlingCarnage,
    MagicWindup,
    MagicSlash,
    SwirlingArcana,
    ArcaneBombWindup,
    CausticCloud,
    SlowTrap,
    EmberTrail,
    UndyingChampionFireWindup,
    BrutalSlashSweep,
    BrutalAreaStrike,
    BrutalStabAttack,
    MeteorLingeringBurn,
    TectonicStrike,
    RatAuraOrigin,
    SlashSweepIndicator,
    ClericHeal,
    RatAuraTarget,
    Dazed,
    Enrage,
    Enshroud,
    RadiusIndicator,
    SlashShockwave,
    IstwanAura,
    Trample,
    MatronArena,
    ArcaneNova,
    MagicSwordNova,
    LodgedBoulder,
    StarsWindupChest,
    StarsWindupHandLeft,
    BrutalSlashShockwave,
    MatronCrushingBall,
    PlagueBreathWindup,
    Retribution,
    Impact,
    Charge,
    Stunned,
    Weak,
    SoulDecay,
    NecrosisAura,
    SoulHarvest,
    SoulHarvestBuff,
    Corruption,
    FrostWave,
    ShadowNova,
    MeteorSlower,
    FireImpact,
    Blind,
    Shocked,
    Exposed,
    PulsarOrb,
    BlindingRay,
    AstralShower,
    WindfurySpammable,
    ReviveTarget,
    IstwanReviveAOE,
    FlameStrikeWindup,
    FlameStrike,
    AdjustableRadiusIndicator,
    Wings,
    Slowed
}
