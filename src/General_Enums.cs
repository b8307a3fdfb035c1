/// <summary>
/// Global enums and one small struct shared across items, combat, stats, prophecy cards, effects,
/// world and menus. The [Flags] enums give each single member one bit, so values combine with
/// bitwise OR. The other enums number their members in order from 0 unless a value is set, so
/// inserting or reordering a member changes the number of every later member, and the first member
/// is what an unset field holds.
/// </summary>
public enum Rarity {None, Normal, Magic, Rare, Set, Unique}
/// <summary>
/// None is 0, the value of an unset field; ITrap.EffectType returns one of these.
/// </summary>
public enum TrapEffectType { None, Dot, Buff}
public enum VerdalSpirits { Eagle, Bear, Wolf, Stag, Boar, Owl, Serpent, Spider, Fox, Hare, Lynx, Raven }
public enum SwingType { None, SwingRightToLeft, SwingLeftToRight, AreaHit, Stab, Shockwave}
/// <summary>
/// IMissile.Type and both fields of MissileVFXOverride hold these values, with None at 0.
/// </summary>
public enum MissileType { None, Arrow, Fireball, Frostbolt, Lightningbolt, Shadowbolt, MagicArrow, ThrowingAxe, Boulder, FireBomb, SlowTrap, GiantArrow, LightningBomb, ArcaneBomb, CausticBomb, MagicPebble, ArcaneSpherePebble, FireArrow, BrutalArrow, IceSpear, Rock, ThrowingDagger, DontFire, IstwanBolt, MagmaOrb, Servitor, ShadowBomb, Thorn, TentacleSpike, PulsarMissile, Rancor }
/// <summary>
/// Shares the names SlowTrap and CausticBomb with MissileType but not their numbers: SlowTrap is 2
/// here and 10 there, so a cast between the two enums changes the name.
/// </summary>
public enum TrapType { None, ToxicTrap, SlowTrap, EmberTrail, CausticBomb, MeteorLingeringBurn, FlameStrike }

/// <summary>
/// Each weapon kind is one bit, from Sword 1 to Scythe 512, so Sword | Bow (65) names two kinds at
/// once and None (0) names none.
/// </summary>
[System.Flags]
public enum WeaponType
{
    None = 0,
    Sword = 1 << 0,
    Dagger = 1 << 1,
    Axe = 1 << 2,
    Mace = 1 << 3,
    Spear = 1 << 4,
    Polearm = 1 << 5,
    Bow = 1 << 6,
    Wand = 1 << 7,
    Staff = 1 << 8,
    Scythe = 1 << 9
}

/// <summary>
/// Ring is a single bit, so it cannot tell the two ring slots apart; InventorySlots does that with
/// Ring1 and Ring2.
/// </summary>
[System.Flags]
public enum WearableType
{
    None = 0,
    Helmet = 1 << 0,
    Armor = 1 << 1,
    Gloves = 1 << 2,
    Boots = 1 << 3,
    /// <summary>
    /// Masks, not slots: the cape is equipped apart from the skinned body parts. An alias stands
    /// before its member so that ToString keeps the member's name.
    /// </summary>
    Hidden = Cape,
    Cape = 1 << 4,
    Necklace = 1 << 5,
    Ring = 1 << 6,
    /// <summary>
    /// Helmet | Armor | Gloves | Boots is 15, which leaves out Cape (16), Necklace (32) and Ring
    /// (64).
    /// </summary>
    AllExceptHidden = Helmet | Armor | Gloves | Boots,
}

/// <summary>
/// The explicit values 0, 1 and 2 rise in the same order as the names, so a numeric comparison
/// ranks them.
/// </summary>
public enum ProficiencyType
{
    NotProficient = 0,
    Proficient = 1,
    HighlyProficient = 2
}

/// <summary>
/// None is 0, so Sword1H is 1 here but 0 in CompendiumWeaponType; the same name maps to numbers one
/// apart, and a cast between the two shifts the name.
/// </summary>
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
/// <summary>
/// Archivist is 3 here and 4 in PlayerCharacter, and KingsGuard is 4 here and 5 there, so the two
/// enums do not match by number.
/// </summary>
public enum NPCCharacter { Anonymous, CursedCleric, Prophet, Archivist, KingsGuard }
public enum QuestItemType { None, DarkArtsScriptures, GaugedBeastEye, StarDust }

/// <summary>
/// Random is 0, so an unset field holds Random; the eleven classes follow, from Warrior 1 to Wizard
/// 11.
/// </summary>
public enum PlayerCharacter { Random, Warrior, Archer, Elementalist, Archivist, KingsGuard, Wildheart, Warlock, Assassin, Paladin, Alchemist, Wizard }

/// <summary>
/// None comes last (4) rather than at 0, so an unset field holds Attack, not None.
/// </summary>
public enum TutorialTypes { Attack, Dash, TargetSelection, Block, None }

public enum WeaponSet { OneHanded, TwoHanded }

/// <summary>
/// Irrelevant is 0 in both specifiers here, so an unset field holds Irrelevant.
/// </summary>
public enum KillCountSkillSpecifier { Irrelevant, SpecificSkill, SkillAcquired }
public enum KillCountWeaponSpecifier { Irrelevant, WhileWeaponBaseEquipped, WhileWeaponTypeEquipped }

/// <summary>
/// Unlike the data structs marked [System.Serializable] in this program, it has no [Serializable]
/// attribute, so Unity does not save it or show it as an inspector field.
/// </summary>
public struct Orientation
{
    public UnityEngine.Vector3 Position;
    public UnityEngine.Vector3 Direction;
}

public enum PerkType { Anchor, Minor, Major, Key }

/// <summary>
/// None is 0, so an unset field names no card; each card's value is its position in the list,
/// starting with BeginningOfTheEnd at 1.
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
    StartingCoinIncrease,
    BrightnessCharge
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
/// Numbering starts at HitPoints = 1, so 0 matches no member and an unset field names no stat; each
/// later stat is one more, so Armor is 6.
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
    /// <summary>
    /// This stat member only shares its name with the SkillGroup enum type.
    /// </summary>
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
    ChanceToBleed
}

/// <summary>
/// None is 0 and the fourteen effects follow, from Burning 1 to Unstunnable 14; DamageReceivedData
/// and EnemyDeathData carry arrays of these.
/// </summary>
public enum StatusEffect { None, Burning, Chilled, Poisoned, Frozen, Shrouded, Stunned, Blind, Bleeding, Slowed, Shocked, Exposed, Thawed, Weak, Unstunnable }

public enum TimedProphecyEventType { KillEnemies, DealDamage, StatusEffectApplied, OpenChest }

public enum VFXAnchor { None, Weapon, OwnerOverhead, OwnerHead, OwnerChest, OwnerRightHand, OwnerLeftHand, OwnerFeet }

/// <summary>
/// AttackVFXOverride and IPoolableVFX.EffectType hold these values. Names shared with SkillType
/// have different numbers, such as Meteor, which is 6 here and 22 there.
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

/// <summary>
/// Contiguous from 0: code loops over (DamageType)i. Physical is the default.
/// </summary>
public enum DamageType { Physical, Fire, Frost, Lightning, Decay, Magic, True, Poise }

/// <summary>
/// Dot | Reflected | OnHit is 76, the mask S_Skill_FrozenArmor tests. OnlyDirect is never set on
/// damage: it is the mask of the direct-hit kinds that on-hit effects test for. NonUltimateSkill
/// carries the Skill bit, so it gets the skill damage scaling. Aliases stand before their member
/// so that ToString keeps the member's name.
/// </summary>
[System.Flags]
public enum DamageFlag
{
    /// <summary>
    /// Because None is 0, HasFlag(None) is true for any value, so an empty mask has to be tested as
    /// flags == None.
    /// </summary>
    None = 0,
    Attack = 1 << 0,
    Skill = 1 << 1,
    /// <summary>
    /// Same value as Dot (4), so either name tests the same bit.
    /// </summary>
    AnyDamageOverTime = Dot,
    Dot = 1 << 2,
    Reflected = 1 << 3,
    Projectile = 1 << 4,
    AreaOfEffect = 1 << 5,
    OnHit = 1 << 6,
    EnvironmentalDamage = Environment,
    Environment = 1 << 7,
    NonStacking = 1 << 8,
    TrapDamage = 1 << 9,
    /// <summary>
    /// Shift binds tighter than |, so this is (1 &lt;&lt; 10) | 2 = 1026. A test for the Skill bit
    /// passes for it, but comparing it for equality with Skill (2) fails.
    /// </summary>
    NonUltimateSkill = 1 << 10 | Skill,
    Melee = 1 << 11,
    Harvest = 1 << 12,
    /// <summary>
    /// 1 | 2 | 16 | 32 | 2048 = 2099; (flags &amp; OnlyDirect) != 0 holds when any one of these
    /// bits is set, not only when all are.
    /// </summary>
    OnlyDirect = Attack | Skill | Projectile | AreaOfEffect | Melee
}

/// <summary>
/// Arrays of base stats are indexed by this value.
/// </summary>
public enum BaseStatType { Strength = 0, Dexterity = 1, Intelligence = 2, Stamina = 3 }

/// <summary>
/// This is not a flag enum, and Chilled is 0, so an unset field holds Chilled rather than a none
/// value.
/// </summary>
public enum BuffType { Chilled, Shocked, PotionOfInsight, Trample, Frozen, Dash, Burning, Thawed, Stunned, Shrouded, RoseBleed, Charge, ChampionEnrage, Bleeding, Exposed, DotPoison, DeerEnrage, Blind }
/// <summary>
/// None comes last (3) rather than at 0, so an unset field holds AddStack.
/// </summary>
public enum BuffBehaviour { AddStack, RefreshDuration, AddAndRefresh, None }

/// <summary>
/// The value goes to the FMOD parameter "armorTypeBoots" (0 none, 1 cloth, 2 medium, 3 heavy).
/// </summary>
public enum ArmorType { None, Cloth, Medium, Heavy }

/// <summary>
/// A bit mask: weapons are the low two bits, off-hands the next two.
/// </summary>
[System.Flags]
public enum HoldableType { None = 0, OneHandedWeapon = 1 << 0, TwoHandedWeapon = 1 << 1, Shield = 1 << 2, MagicOffhand = 1 << 3 }

/// <summary>
/// There is no zero member, since values run from Generic 1 to QuestItem 32, so default(ItemType)
/// matches no name; Holdable | Wearable is 12.
/// </summary>
[System.Flags]
public enum ItemType { Generic = 1 << 0, Currency = 1 << 1, Holdable = 1 << 2, Wearable = 1 << 3, Consumable = 1 << 4, QuestItem = 1 << 5 }

/// <summary>
/// Exactly 0..10: the equipped items, their save and the UI slot icons are indexed by this value.
/// </summary>
public enum InventorySlots { Helmet, Armor, Gloves, Boots, Cape, Necklace, Ring1, Ring2, MainHand, OffHand, TwoHand }

public enum Direction { None, Forward, Backward, Clockwise, CounterClockwise }
public enum EnemyType { Unspecified, RatsNest, UndyingChampion, EldritchTentacle, EldritchGod }
/// <summary>
/// This is not a flag enum, so one value holds only one tag, which is why EnemyDeathData.Tags is an
/// array; Boss is 0.
/// </summary>
public enum EnemyTags { Boss, Husk, Beast, DarknessEnemy }

/// <summary>
/// Stored as a byte in item subtypes and as a key in the saved account.
/// </summary>
public enum CurrencyType { StrayStar, PermanentGold }
public enum ConsumableType { StatElixir, DarknessCountPotion, DarknessLevelPotion }

/// <summary>
/// There is no zero member; Prefix 1, Suffix 2 and Corrupted 4 combine, so Prefix | Corrupted is 5.
/// </summary>
[System.Flags]
public enum AffixType { Prefix = 1 << 0, Suffix = 1 << 1, Corrupted = 1 << 2 }

public enum AttackAvailability { StandingOnly, Always }

/// <summary>
/// Names build the term "UI/AttackSpeed_" + name.
/// </summary>
public enum AttackSpeedType { Normal, Fast, Slow }

/// <summary>
/// Names build the term "Proficiency_" + name, as the weapon and off-hand proficiencies do.
/// </summary>
public enum CompendiumWeaponType { Sword1H, Sword2H, Axe1H, Axe2H, Mace1H, Mace2H, Dagger, Spear, Polearm, Bow, Wand, Staff, Shield, MagicOffhand }

/// <summary>
/// Keyboard is 0 and Gamepad is 1, the same values as KeybindingCategory's Keyboard and GamePad.
/// </summary>
public enum ControlContext { Keyboard, Gamepad }

/// <summary>
/// Build indices: MAIN is the main menu scene.
/// </summary>
public enum GameScenes { MAIN = 0 }

/// <summary>
/// Irrelevant is 0 in this enum and the specifiers below, so an unset field holds it, except in
/// DamageSourceSpecifier, which has no Irrelevant and defaults to DamageTaken.
/// </summary>
public enum KillCountEnemyType { Irrelevant, SpecificEnemyType, EnemiesWithTag }
public enum EnemyStatusSpecifier { Irrelevant, WithStatusEffect, WhilePlayerHasStatus }
public enum DamageSourceSpecifier { DamageTaken, DamageDealt }
public enum DamageDealtTypeSpecifier { Irrelevant, SpecificDamageType }
public enum DamageDealtFlagsSpecifier { Irrelevant, WithSpecificFlags }
