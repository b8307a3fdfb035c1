/// <summary>
/// Skill enums for groups, skill actions, descriptive tags and the full list of skill identities.
/// All of them are plain ordered enums with the first member at 0. The comments and the #region
/// inside SkillType group entries for reading but do not change their numbers.
/// </summary>
public enum SkillGroup
{
    /// <summary>
    /// None is 0 and the ten groups follow, from Trickster 1 to Astromancer 10; the SkillGroup stat
    /// in StatType only shares the name.
    /// </summary>
    None, Trickster, Windseeker, Barbarian, Juggernaut, FireSage, Cryomancer, Warlock, Summoner, Pathfinder, Astromancer
}

public enum SkillAction
{
    /// <summary>
    /// There is no None member, so an unset field holds Reroll.
    /// </summary>
    Reroll, Banish, Random, Remove, RefreshShop, HealPot, ExperiencePot
}

public enum SkillTags
{
    /// <summary>
    /// This is not a flag enum, so one value names one tag.
    /// </summary>
    None, Attack, Projectile, AOE, Physical, Fire, Frost, Lightning, Decay, Magic, Proc, Minion, Debuff, Buff, DamageOverTime, Heal, Trigger, Distance, Cooldown, Character, Unique
}

public enum SkillType
{
    None,

    // Main skills
    ToxicTrap,
    VenomousCoating,
    MalignantWill,
    CausticBomb,
    Exploit,
    ThundergodsWrath,
    CycloneStrike,
    Windfury,
    Spark,
    Tornado,
    BurningBlood,
    Execute,
    Charge,
    DoubleSwing,
    Berserk,
    SwirlingCarnage,
    Retribution,
    HoldingGrudges,
    Trample,
    Impact,
    DefensiveStance,
    Meteor,
    EmberTrail,
    Combustion,
    MagmaOrb,
    DragonsBreath,
    Inferno,
    FrozenArmor,
    SoulDecay,
    ChampionEnrage,
    SlowTrap,
    ClericHeal,
    PlagueBreath,
    ShieldBash,
    Deadeye,
    ElementalOverload,
    ThunderStrike,
    HowlingIce,
    Frostbite,
    SwirlingArcana,
    AncientKnowledge,
    DeathsGamble,
    TectonicStrike,
    RatAlphaAura,
    Ricochet,
    Dash,
    IceSpears,
    RatKingEruption,

    // Summon skills
    Verdal,

    // Hidden skills
    Enshroud,
    RegulatorAttack,
    Stormseeker,
    HeraldStomp,
    IstwanHolyJump,
    IstwanLightningStrikes,
    MatronArena,
    CarnageReaver,
    Executioner,
    BoulderBreaker,
    TwistedCrowEffigy,
    MatronCrushingBall,
    MudmanArmor,
    MudmanBurn,
    MonstrosityVenom,
    MonstrosityCharge,
    MonstrosityCausticSpray,
    NecrosisAura,
    SoulHarvest,
    Servitor,
    Corruption,
    LudwigFrostWave,
    ElderAttack,
    ElderArcaneSphere,
    Porcupine,
    SaintsKeepsakes,
    Rosethorn,
    BuffOnChannel,
    OccultSacrifice,
    TentacleSpikes,
    PulsarOrb,
    GoreEye,
    AstralShower,

    #region SECRET BOSS SKILLS
    DeerCallDead,
    DeerAstralStomp,
    DeerEnrage,
    Cinderstrike,
    IstwanRevive,
    TreadsOfVoyage,
    FlameStrike,
    #endregion

    /// <summary>
    /// It sits after the region, so it is the last value, one above FlameStrike, and any skill
    /// added above it changes its number.
    /// </summary>
    VoidStep,
}
