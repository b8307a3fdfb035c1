// Scene 1's enemy kinds that use the enemy base class: rats, hound, cleric and herald, executor, husks, justiciar, regulator,
// scholars, monstrosity and deer, each with its sound script, skills, tree and the prefabs its skills spawn, in lairs of their own
// on a ring beyond the other lairs, and the rats and the hound in the world's presets.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Controllers.AI;
using CyroRia.Enviroment;
using CyroRia.Skills;
using CyroRia.Stats;
using CyroRia.VFX;
using CyroRia.World;
using FMODUnity;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static partial void EnemyKindsContent(Transform root)
        {
            var vfx = VfxManagerPrefab;
            var effects = new List<GameObject>((GameObject[])FieldOf(vfx.GetType(), "VFXPrefabs").GetValue(vfx));
            var placed = new List<S_Character_EnemyBase>();

            // The plague rat: breathes a poisoning cone at a hero close in front of it.
            var plagueRat = Quadruped(Enemy("PlagueRat", EnemyType.Unspecified, 30, EnemyTags.Beast));
            plagueRat.Config.AvailableSkills = new SO_SkillConfig[] { PlagueBreath() };
            Breather(plagueRat);
            RatClips(plagueRat);
            Sounds<S_FMOD_PlagueRat>(plagueRat.gameObject, "Enemies");

            // The alpha rat: breathes as the plague rat does, and in combat frenzies the rats and other allies around it until it dies.
            var alphaRat = Quadruped(Enemy("AlphaRat", EnemyType.Unspecified, 60, EnemyTags.Beast));
            var aura = Skill<SO_SkillConfig_Aura>(SkillType.RatAlphaAura, SkillGroup.None);
            aura.VFXEffect = VFXEffect.RatAuraOrigin;
            aura.Radius = 8;
            aura.Buff = BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.Trample, StatusEffect.None, BuffBehaviour.RefreshDuration, 600,
                0, new S_Stat(StatType.MovementSpeed) { Amount = 30 }, new S_Stat(StatType.IncreasedPhysicalDamage) { Amount = 30 });
            aura.AllowedEnemyTypes = new[] { EnemyType.Unspecified };
            alphaRat.Config.AvailableSkills = new SO_SkillConfig[] { PlagueBreath(), aura };
            Breather(alphaRat);
            RatClips(alphaRat);
            Sounds<S_FMOD_AlphaRat>(alphaRat.gameObject, "Enemies");
            placed.Add(alphaRat);

            // The decaying hound: leaps at a hero further off (a bite on landing), bites one close.
            var hound = Quadruped(Enemy("DecayingHound", EnemyType.Unspecified, 80, EnemyTags.Beast));
            Attacks(hound, Attack("LeapBite", 12, 3, 4, SwingType.AreaHit));
            Jumper(hound);
            Steps(hound, "FMOD_Foot", "Walk");
            Clips(hound, ("Attack", 0.2f, "FMOD_AttackBegin", "Hound_Left"), ("Jump", 0.1f, "FMOD_AttackBegin", "Hound_JumpBegin"), ("Jump", 0.8f, "FMOD_AttackBegin", "Hound_JumpEnd"));
            Brain(hound, new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.DistanceToEnemyLessThan, false, 4), Is(AIDecoratorType.IndexedAttackReady, true, 1) },
                Actions = new[] { Action(AIActionType.JumpAttack, 1.5f, 1) } });
            Sounds<S_FMOD_DecayingHound>(hound.gameObject, "Enemies");
            placed.Add(hound);

            // The deprived cleric: heals its most wounded ally, throws magic pebbles at the hero from afar.
            var cleric = Enemy("DeprivedCleric", EnemyType.Unspecified, 60);
            var heal = Skill<SO_SkillConfig_HealOnDemand>(SkillType.ClericHeal, SkillGroup.None);
            heal.Cooldown = 8;
            heal.VFXEffect = VFXEffect.ClericHeal;
            heal.HealAmountRange = new FloatRange { Min = 30, Max = 30 };
            cleric.Config.AvailableSkills = new SO_SkillConfig[] { heal };
            Attacks(cleric, Attack("MagicPebble", 6, 10, 2, SwingType.None, MissileType.MagicPebble));
            Clips(cleric, ("Attack", 0.1f, "FMOD_GenericAttackStart", "MagicSwing_Begin"), ("Attack", 0.2f, "FMOD_GenericAttackStart", "MagicPebble"),
                ("Attack", 0.3f, "FMOD_GenericAttackStart", "MagicSwing_Hit"));   // its swing's and its throw's cues, on the one attack clip
            Brain(cleric,
                new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.HasInjuredAllies, true), Is(AIDecoratorType.SkillCooldownReady, true, 0) },
                    Actions = new[] { Action(AIActionType.UseSkillInstant, 0) } },
                new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.InAttackRange, true, 1), Is(AIDecoratorType.IndexedAttackReady, true, 1) },
                    Actions = new[] { Action(AIActionType.IndexedAttack, 1) } });
            Sounds<S_FMOD_DeprivedCleric>(cleric.gameObject, "Enemies");
            placed.Add(cleric);

            // The herald, the cleric's ally: its stomp strikes the hero and heals the allies it reaches.
            var herald = Enemy("Herald", EnemyType.Unspecified, 150);
            var stomp = Skill<SO_SkillConfig_HeraldStomp>(SkillType.HeraldStomp, SkillGroup.None);
            stomp.HealAmountRange = new FloatRange { Min = 20, Max = 20 };
            herald.Config.AvailableSkills = new SO_SkillConfig[] { stomp };
            Attacks(herald, Attack("Stomp", 12, 3, 4, SwingType.AreaHit));
            Steps(herald, "FMOD_Footstep", 1f);
            Clips(herald, ("Attack", 0.05f, "FMOD_Breath", "In"), ("Attack", 0.1f, "FMOD_Inquisitor_AttackStart_RFoot", "Begin"), ("Attack", 0.2f, "FMOD_Inquisitor_AttackSword", "Swing"),
                ("Attack", 0.3f, "FMOD_Inquisitor_AttackStart_RFoot", "Stomp"), ("Attack", 0.5f, "FMOD_Breath", "Out"));
            Brain(herald, new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.InAttackRange, true, 1), Is(AIDecoratorType.IndexedAttackReady, true, 1) },
                Actions = new[] { Action(AIActionType.IndexedAttack, 1) } });
            Sounds<S_FMOD_Herald>(herald.gameObject, "Enemies");

            // The executor: leaps at a hero further off (a slam on landing), swings its sword at one close.
            var executor = Enemy("Executor", EnemyType.Unspecified, 150);
            Attacks(executor, Attack("JumpAttack", 15, 3, 5, SwingType.AreaHit));
            Jumper(executor);
            Steps(executor, "FMOD_Footstep", 1f);
            Clips(executor, ("Attack", 0.05f, "FMOD_Breath", "In"), ("Attack", 0.1f, "FMOD_Inquisitor_AttackSword", "GruntStart"), ("Attack", 0.3f, "FMOD_Inquisitor_AttackSword", "Swing"),
                ("Attack", 0.45f, "FMOD_Inquisitor_AttackSword", "GruntEnd"), ("Attack", 0.5f, "FMOD_Breath", "Out"),
                ("Jump", 0.05f, "FMOD_Inquisitor_AttackSword", "JumpAttackStart"), ("Jump", 0.8f, "FMOD_Inquisitor_AttackSword", "Land"));
            Brain(executor, new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.DistanceToEnemyLessThan, false, 4), Is(AIDecoratorType.IndexedAttackReady, true, 1) },
                Actions = new[] { Action(AIActionType.JumpAttack, 1.5f, 1) } });
            Sounds<S_FMOD_Executor>(executor.gameObject, "Enemies");
            placed.Add(executor);

            // The husk assassin: shrouds itself when it can, throws daggers from afar.
            var assassin = Enemy("HuskAssassin", EnemyType.Unspecified, 60, EnemyTags.Husk);
            var enshroud = Skill<SO_SkillConfig_BuffOnDemand>(SkillType.Enshroud, SkillGroup.None);
            enshroud.VFXEffect = VFXEffect.Enshroud;
            enshroud.Buff = BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.Shrouded, StatusEffect.Shrouded, BuffBehaviour.RefreshDuration, 3);
            enshroud.Cooldown = 10;
            assassin.Config.AvailableSkills = new SO_SkillConfig[] { enshroud };
            Clips(assassin, [.. CastClip, ("Attack", 0.1f, "FMOD_GenericAttackStart", "DaggerSlash_Begin"), ("Attack", 0.2f, "FMOD_GenericAttackStart", "DaggerThrow_Begin"),
                ("Attack", 0.3f, "FMOD_GenericAttackStart", "DaggerSlash_Hit")]);
            Thrower(assassin, new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.SkillCooldownReady, true, 0), Is(AIDecoratorType.HasBuffOfType, false, (float)BuffType.Shrouded) },
                Actions = new[] { Action(AIActionType.UseSkillInstant, 0) } });
            Sounds<S_FMOD_HuskAssassin>(assassin.gameObject, "Enemies");
            placed.Add(assassin);

            // The husk beggar: throws daggers from afar.
            var beggar = Enemy("HuskBeggar", EnemyType.Unspecified, 40, EnemyTags.Husk);
            Thrower(beggar);
            Clips(beggar, ("Attack", 0.1f, "FMOD_GenericAttackStart", "RunJumpAttack_Begin"), ("Attack", 0.2f, "FMOD_GenericAttackStart", "DaggerThrow_Begin"),
                ("Attack", 0.3f, "FMOD_GenericAttackStart", "RunJumpAttack_Hit"));
            Sounds<S_FMOD_HuskBeggar>(beggar.gameObject, "Enemies");
            placed.Add(beggar);

            // The husk mudman: its mud takes the hero's direct hits, each throwing a caustic bomb back; the last one cast off, it burns
            // enraged and bursts when it dies.
            var mudman = Enemy("HuskMudman", EnemyType.Unspecified, 120, EnemyTags.Husk);
            var armor = Skill<SO_SkillConfig_MudmanArmor>(SkillType.MudmanArmor, SkillGroup.None);
            armor.TotalStacks = 3;
            armor.EliteTotalStacks = 5;
            armor.ProtectionBuff = ScriptableObject.CreateInstance<SO_DamageAbsorptionBuff>();
            BuffConfig(armor.ProtectionBuff, BuffType.Shrouded, StatusEffect.None, BuffBehaviour.RefreshDuration, 600);
            armor.ProtectionBuff.CountsAs = SO_DamageAbsorptionBuff.DamageAbsorptionType.Blocked;
            armor.CloudDamage = new S_DotInstance { Damage = new S_DamageInstance { Type = DamageType.Decay, Amount = 3 }, DotDuration = 3 };
            var burn = Skill<SO_SkillConfig_MudmanBurn>(SkillType.MudmanBurn, SkillGroup.None);
            burn.EffectOnCast = VFXEffect.FireNova;
            burn.BurnDebuff = Dot(BuffType.Burning, StatusEffect.Burning, DamageType.Fire);
            burn.BurnDamage = new S_DotInstance { Damage = new S_DamageInstance { Type = DamageType.Fire, Amount = 2 }, DotDuration = 600 };
            burn.BurnStats = new[] { new S_Stat(StatType.IncreasedPhysicalDamage) { Amount = 50 } };
            burn.ExplosionDamage = new S_DamageRange(DamageType.Fire, 15);
            burn.ExplosionArea = 3;
            mudman.Config.AvailableSkills = new SO_SkillConfig[] { armor, burn };
            Clips(mudman, [("CastSpell", 0.1f, "FMOD_GenericEnemyAnimationEvent", "Buff_Windup"), .. CastClip, ("CastSpell", 0.6f, "FMOD_GenericEnemyAnimationEvent", "Buff_Enabled")]);   // its burn's cast
            Steps(mudman, "FMOD_Footstep", 1f);
            Clips(mudman, ("Attack", 0.05f, "FMOD_Breath", "In"), ("Attack", 0.1f, "FMOD_GenericEnemyAnimationEvent", "SingleAttack_Windup"),
                ("Attack", 0.3f, "FMOD_GenericEnemyAnimationEvent", "SingleAttack_Swing"), ("Attack", 0.5f, "FMOD_Breath", "Out"));
            Brain(mudman);
            Sounds<S_FMOD_HuskMudman>(mudman.gameObject, "Enemies");
            placed.Add(mudman);

            // The justiciar: throws lightning bombs at the hero from afar.
            var justiciar = Enemy("Justiciar", EnemyType.Unspecified, 100);
            Attacks(justiciar, Attack("LightningBomb", 10, 10, 3, SwingType.None, MissileType.LightningBomb));
            Steps(justiciar, "FMOD_Footstep", 1f);
            Clips(justiciar, ("Attack", 0.05f, "FMOD_Breath", "In"), ("Attack", 0.2f, "FMOD_ProjectileThrow", null), ("Attack", 0.5f, "FMOD_Breath", "Out"));
            Brain(justiciar, new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.InAttackRange, true, 1), Is(AIDecoratorType.IndexedAttackReady, true, 1) },
                Actions = new[] { Action(AIActionType.IndexedAttack, 1) } });
            Sounds<S_FMOD_Justiciar>(justiciar.gameObject, "Enemies");
            placed.Add(justiciar);

            // The regulator: each of its strikes marks the hero's place, struck after a delay; its stormseeker sweeps lightning at the hero.
            var regulator = Enemy("Regulator", EnemyType.Unspecified, 120);
            regulator.Config.Attacks = new[] { Attack("Strike", 10, 2, 1, SwingType.AreaHit) };   // the marked place's area
            var mark = Skill<SO_SkillConfig_RegulatorAttack>(SkillType.RegulatorAttack, SkillGroup.None);
            var seeker = Skill<SO_SkillConfig_Stormseeker>(SkillType.Stormseeker, SkillGroup.None);
            seeker.Damage = new S_DamageRange(DamageType.Lightning, 3);
            seeker.Duration = 3;
            seeker.DistanceBetweenStrikes = 1;
            seeker.VFXEffect = VFXEffect.ArcaneNova;
            seeker.DelayOnVFX = true;
            regulator.Config.AvailableSkills = new SO_SkillConfig[] { seeker, mark };   // the stormseeker casts spell 0, itself
            Clips(regulator, CastClip);
            Steps(regulator, "FMOD_Footstep", 1f);
            Clips(regulator, ("Attack", 0.05f, "FMOD_Breath", "In"), ("Attack", 0.1f, "FMOD_Inquisitor_AttackStart_RFoot", "Begin"),
                ("Attack", 0.3f, "FMOD_Inquisitor_AttackStart_RFoot", "Stomp"), ("Attack", 0.5f, "FMOD_Breath", "Out"));
            Brain(regulator, new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.SkillCooldownReady, true, 0) }, Actions = new[] { Action(AIActionType.UseSkillInstant, 0) } });
            Sounds<S_FMOD_Regulator>(regulator.gameObject, "Enemies");
            placed.Add(regulator);

            // The scholars: the elder's arcane bombs bounce on at the hero from where they land, the adept and apprentice at his side swing.
            var elder = Enemy("ScholarElder", EnemyType.Unspecified, 150);
            elder.Config.Attacks = new[] { Attack("ArcaneBomb", 8, 10, 3, SwingType.None, MissileType.ArcaneBomb) };
            var bounce = Skill<SO_SkillConfig_ElderAttack>(SkillType.ElderAttack, SkillGroup.None);
            bounce.Jumps = 2;
            elder.Config.AvailableSkills = new SO_SkillConfig[] { bounce };
            Brain(elder, new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.InAttackRange, false, 0) }, Actions = new[] { Action(AIActionType.MoveToEnemy, 8) } },
                new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.AnyAttackReady, false) }, Actions = new[] { Action(AIActionType.Wait, 0.5f) } });   // it walks into its bombs' reach and throws from there
            Sounds<S_FMOD_ScholarElder>(elder.gameObject, "Enemies");
            placed.Add(elder);
            var adept = Enemy("ScholarAdept", EnemyType.Unspecified, 80);
            Sounds<S_FMOD_ScholarAdept>(adept.gameObject, "Enemies");
            var apprentice = Enemy("ScholarApprentice", EnemyType.Unspecified, 50);
            Sounds<S_FMOD_ScholarApprentice>(apprentice.gameObject, "Enemies");
            foreach (var scholar in new[] { elder, adept, apprentice })
            {
                Steps(scholar, "FMOD_Footstep", 1f);
                Clips(scholar, ("Attack", 0.05f, "FMOD_Breath", "In"), ("Attack", 0.1f, "FMOD_Inquisitor_AttackSword", "Windup"),
                    ("Attack", 0.3f, "FMOD_Inquisitor_AttackSword", "Swing"), ("Attack", 0.5f, "FMOD_Breath", "Out"));
            }

            // The monstrosity: charges a hero further off, stomping as it runs and stunned when the charge ends; each charge sprays caustic
            // bombs round the hero; each of its hits poisons the hero more the lower its own HP.
            var monstrosity = Enemy("Monstrosity", EnemyType.Unspecified, 200, EnemyTags.Beast);
            var spray = Skill<SO_SkillConfig_MonstrostiyCausticSpray>(SkillType.MonstrosityCausticSpray, SkillGroup.None);
            spray.CloudDamage = new S_DotInstance { Damage = new S_DamageInstance { Type = DamageType.Decay, Amount = 3 }, DotDuration = 3 };
            spray.Cooldown = 0;   // ready for the first charge
            var charge = Skill<SO_SkillConfig_MonstrosityCharge>(SkillType.MonstrosityCharge, SkillGroup.None);
            charge.Buff = BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.Trample, StatusEffect.None, BuffBehaviour.RefreshDuration, 3,
                0, new S_Stat(StatType.MovementSpeed) { Amount = 50 });
            charge.Duration = 3;
            charge.DamageRange = new S_DamageRange(DamageType.Physical, 5);
            charge.Area = 2;
            charge.MinimumDistanceBetweenStomps = 2;   // a stomp every 2 m it runs
            charge.MovementSpeedBonus = 50;
            charge.Cooldown = 0;   // ready when it first meets the hero
            charge.StunBuff = BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.Stunned, StatusEffect.Stunned, BuffBehaviour.RefreshDuration, 1);
            charge.StunDuration = 1;
            var venom = Skill<SO_SkillConfig_MonstrosityVenom>(SkillType.MonstrosityVenom, SkillGroup.None);
            venom.Debuff = Dot(BuffType.DotPoison, StatusEffect.Poisoned, DamageType.Decay);
            venom.MinDamageOverTime = new S_DamageInstance { Type = DamageType.Decay, Amount = 1 };
            venom.MaxDamageOverTime = new S_DamageInstance { Type = DamageType.Decay, Amount = 5 };
            monstrosity.Config.AvailableSkills = new SO_SkillConfig[] { spray, charge, venom };   // the charge casts spell 0, the spray
            Clips(monstrosity, [.. CastClip, ("Attack", 0.1f, "FMOD_GenericAttackStart", "Attack_Begin")]);
            Brain(monstrosity, new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.DistanceToEnemyLessThan, false, 5), Is(AIDecoratorType.SkillCooldownReady, true, 1) },
                Actions = new[] { Action(AIActionType.UseSkillInstant, 1) } });
            Sounds<S_FMOD_EnemyBase>(monstrosity.gameObject, "Enemies");
            placed.Add(monstrosity);

            // The deer: vanishes and lands past the hero in an astral stomp, enraged from then on; enraged, its stomps call rancors out
            // of the dead bodies they reach, which fly at the hero once it stomps no more.
            var deer = Enemy("Deer", EnemyType.Unspecified, 200, EnemyTags.Beast);
            var astral = Skill<SO_SkillConfig_DeerAstralStomp>(SkillType.DeerAstralStomp, SkillGroup.None);
            astral.Cooldown = 10;
            astral.Duration = 1;
            astral.Area = 4;
            astral.Damage = new S_DamageRange(DamageType.Magic, 12);
            astral.EffectOnLanding = VFXEffect.AreaStrike;
            astral.InvisibilityCurve = Line(0, 0, 1, 1);
            astral.EnrageBuff = BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.DeerEnrage, StatusEffect.None, BuffBehaviour.RefreshDuration, 600,
                0, new S_Stat(StatType.IncreasedPhysicalDamage) { Amount = 30 });
            astral.UnstunnableBuff = BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.Charge, StatusEffect.None, BuffBehaviour.RefreshDuration, 5);
            var callDead = Skill<SO_SkillConfig_DeerCallDead>(SkillType.DeerCallDead, SkillGroup.None);
            callDead.DamagePerRancor = new S_DamageRange(DamageType.Magic, 4);
            deer.Config.AvailableSkills = new SO_SkillConfig[] { astral, callDead };
            Clips(deer, [("CastSpell", 0.2f, "CastWindup", null), .. CastClip, ("Attack", 0.1f, "FMOD_GenericAttackStart", "Attack_Begin")]);
            Brain(deer, new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.SkillCooldownReady, true, 0), Is(AIDecoratorType.IsCasting, false) },
                Actions = new[] { Action(AIActionType.CastSpell, 0) } });
            Sounds<S_FMOD_EnemyBase>(deer.gameObject, "Enemies");
            placed.Add(deer);

            // The tentacle's own animation controller.
            var tentacle = ((GameObject[])FieldOf(typeof(S_WorldManager), "EnemyPrefabs").GetValue(WorldManagerPrefab))
                .Select(e => e.GetComponent<S_Character_EnemyBase>()).First(e => e.EnemyType == EnemyType.EldritchTentacle);
            Set(tentacle, "animationController", As<S_AnimationController_Tentacle>(tentacle.AnimationController));

            // What the kinds' attacks and skills spawn (the effects that others' skills spawn stand in the pool already), the missiles
            // with their sounds.
            foreach (var effect in new[] { VFXEffect.PlagueBreath, VFXEffect.RatAuraOrigin, VFXEffect.ClericHeal, VFXEffect.Enshroud })
                Effect<S_VFX_TimedEffect>(effect, effects);
            Effect<S_VFX_AttachableEffect>(VFXEffect.PlagueBreathWindup, effects).Anchor = VFXAnchor.OwnerHead;
            Sounds<S_FMOD_SpellCast_Instant_VFX>(effects.First(e => e.GetComponent<IPoolableVFX>().EffectType == VFXEffect.PlagueBreath), "VFX");
            Set(vfx, "VFXPrefabs", effects.ToArray());
            var pebble = Missile<S_Missile_Seeking>(MissileType.MagicPebble);
            Sounds<S_Fmod_Projectile_MagicPebble>(pebble, "Projectiles").thisMissile = pebble.GetComponent<S_Missile>();
            var dagger = Missile<S_Missile>(MissileType.ThrowingDagger);
            Sounds<S_Fmod_Projectile_ThrowingDagger>(dagger, "Projectiles").thisMissile = dagger.GetComponent<S_Missile>();
            Missiles(pebble);
            Missiles(dagger);
            Missiles(Missile<S_Missile>(MissileType.Rancor));
            var lightning = Projectile(MissileType.LightningBomb);
            Sounds<S_Fmod_LightningBomb>(lightning.gameObject, "Projectiles").thisProjectile = lightning;
            Sounds<S_Fmod_Projectile_ArcaneBomb>(Projectile(MissileType.ArcaneBomb).gameObject, "Projectiles");

            // The lairs, on a ring beyond the others, clear of the road along the x axis and of the hub; the cleric's herald, the
            // alpha's rats, the elder's scholars and the deer's dead beside them.
            var lairs = Lairs(placed.Take(8).ToList()).Concat(Lairs(placed.Skip(8).ToList())).ToArray();
            var ring = new (float, float)[] { (15, 90), (45, 90), (135, 90), (255, 135), (195, 90), (225, 90), (315, 90), (345, 90), (0, 135), (60, 135), (120, 135), (180, 135) };
            var run = (CyroRia.S_RunManager)_shared[typeof(CyroRia.S_RunManager)];
            var places = new List<GameObject>((GameObject[])FieldOf(run.GetType(), "_teleportLocations").GetValue(run));
            for (int i = 0; i < lairs.Length; i++)
            {
                var at = Quaternion.Euler(0, ring[i].Item1, 0) * new Vector3(0, 0, ring[i].Item2);
                lairs[i].parent.position += at - lairs[i].position;
                // The place `teleporttolocation` names, 10 m short of the lair on the way out from the start.
                var place = new GameObject(placed[i].name + "Lair");
                place.transform.SetParent(root, false);
                place.transform.position = at * ((ring[i].Item2 - 10) / ring[i].Item2);
                places.Add(place);
            }
            Set(run, "_teleportLocations", places.ToArray());
            S_Character_EnemyBase Beside(GameObject kind, Transform lair, Vector3 at, string id)
            {
                var ally = Object.Instantiate(kind, lair).GetComponent<S_Character_EnemyBase>();
                ally.transform.localPosition = at;
                ally.CharacterID = lair.name + "_" + id;
                return ally;
            }
            Transform Of(S_Character_EnemyBase kind) => lairs[placed.IndexOf(kind)];
            var rats = new List<S_Character> { Beside(plagueRat.gameObject, Of(alphaRat), new Vector3(-2, 0, 1), "PlagueRat0"), Beside(plagueRat.gameObject, Of(alphaRat), new Vector3(2, 0, 1), "PlagueRat1") };
            Set(Of(alphaRat).GetComponentInChildren<S_Character_EnemyBase>(true), "startingAllies", rats);
            Set(Of(cleric).GetComponentInChildren<S_Character_EnemyBase>(true), "startingAllies", new List<S_Character> { Beside(herald.gameObject, Of(cleric), new Vector3(0, 0, -3), "Herald") });
            // The cursed cleric's body beside the cleric, its rig turning to a hero who walks into its sphere while it is enabled.
            var cursed = new GameObject("CursedClericBody").AddComponent<CyroRia.NPC.S_CursedClericBody>();
            cursed.transform.SetParent(Of(cleric), false);
            cursed.transform.localPosition = new Vector3(3, 0, 3);
            var lookSphere = cursed.gameObject.AddComponent<SphereCollider>();
            (lookSphere.isTrigger, lookSphere.radius) = (true, 15);
            Wire(cursed);
            Beside(adept.gameObject, Of(elder), new Vector3(-3, 0, -2), "ScholarAdept");
            Beside(apprentice.gameObject, Of(elder), new Vector3(3, 0, -2), "ScholarApprentice");
            for (int i = 0; i < 4; i++)
            {
                var body = new GameObject("DeadBody" + i).AddComponent<S_EnvTarget>();
                body.gameObject.layer = EnemiesLayer;
                body.gameObject.AddComponent<SphereCollider>();
                body.transform.SetParent(Of(deer), false);
                body.transform.localPosition = -Of(deer).position.normalized * 14 + Quaternion.Euler(0, 45 + 90 * i, 0) * new Vector3(0, 0, 4);   // round where it lands, 4 m past a hero at its lair's place
            }

            // The world's presets: the rats' pack and the hound, where each held a husk.
            foreach (var preset in _roots.SelectMany(r => r.GetComponentsInChildren<S_EnemyPreset>(true)))
            {
                foreach (var husk in preset.GetComponentsInChildren<S_Character_EnemyBase>(true))
                    Object.DestroyImmediate(husk.gameObject);
                var pack = preset.name == "Preset_Rats" ? new[] { alphaRat, plagueRat, plagueRat } : new[] { hound };
                for (int i = 0; i < pack.Length; i++)
                {
                    var member = Object.Instantiate(pack[i].gameObject, preset.transform).GetComponent<S_Character_EnemyBase>();
                    member.transform.localPosition = new Vector3(2 * i, 0, 8);   // beside the road's end
                    member.CharacterID = preset.name + "_" + pack[i].name + i;
                    member.OnPreviouslyKilled.AddListener(() => member.gameObject.SetActive(false)); // scene: SetActive(false) on its object, so no update runs before its removal
                }
            }
        }

        /// <summary>The kind's four-legged animation controller in place of the builder's.</summary>
        static S_Character_EnemyBase Quadruped(S_Character_EnemyBase enemy)
        {
            Set(enemy, "animationController", As<S_AnimationController_Quadriped>(enemy.AnimationController));
            return enemy;
        }

        /// <summary>A rat's steps and its jump bite's two phases, as its sound script hears them.</summary>
        static void RatClips(S_Character_EnemyBase rat)
        {
            Steps(rat, "FMOD_RatFootstep", null);
            Clips(rat, ("Attack", 0.1f, "FMOD_JumpBite", "Jump"), ("Attack", 0.3f, "FMOD_JumpBite", "Bite"));
        }

        /// <summary>Each step of the walk clip also sent as the kind's sound script hears it.</summary>
        static void Steps(S_Character_EnemyBase enemy, string function, object argument) =>
            Clips(enemy, ("Locomotion", 0.3f, function, argument), ("Locomotion", 0.6f, function, argument));

        static SO_SkillConfig_PlagueBreath PlagueBreath()
        {
            var breath = Skill<SO_SkillConfig_PlagueBreath>(SkillType.PlagueBreath, SkillGroup.None);
            breath.Cooldown = 6;
            breath.Range = 4;
            breath.Angle = 60;
            breath.DamageRange = new S_DamageRange(DamageType.Decay, 4);
            breath.DotDamage = new S_DotInstance { Damage = new S_DamageInstance { Type = DamageType.Decay, Amount = 2 }, DotDuration = 3 };
            breath.VfxEffect = VFXEffect.PlagueBreath;
            breath.WindupVFX = VFXEffect.PlagueBreathWindup;
            breath.DotDebuff = Dot(BuffType.DotPoison, StatusEffect.Poisoned, DamageType.Decay);
            return breath;
        }

        /// <summary>The spell clip with its wind-up, and a tree that breathes (spell 0) at a hero close by.</summary>
        static void Breather(S_Character_EnemyBase enemy)
        {
            Clips(enemy, [("CastSpell", 0.2f, "CastWindup", null), .. CastClip]);
            Brain(enemy, new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.DistanceToEnemyLessThan, true, 4), Is(AIDecoratorType.SkillCooldownReady, true, 0),
                Is(AIDecoratorType.IsCasting, false) }, Actions = new[] { Action(AIActionType.CastSpell, 0) } });
        }

        /// <summary>A dagger thrown as attack 1 at a hero in range, after the kind's own nodes.</summary>
        static void Thrower(S_Character_EnemyBase enemy, params S_BehaviorNode[] nodes)
        {
            Attacks(enemy, Attack("DaggerThrow", 6, 10, 2, SwingType.None, MissileType.ThrowingDagger));
            Brain(enemy, [.. nodes, new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.InAttackRange, true, 1), Is(AIDecoratorType.IndexedAttackReady, true, 1) },
                Actions = new[] { Action(AIActionType.IndexedAttack, 1) } }]);
        }

        /// <summary>The sound script T on a kind's prefab, each of its events under the folder and the prefab's name.</summary>
        static T Sounds<T>(GameObject on, string folder) where T : Component
        {
            var sound = on.AddComponent<T>();
            foreach (var f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (f.FieldType == typeof(EventReference))
                    f.SetValue(sound, Ev("event:/" + folder + "/" + on.name + "/" + char.ToUpper(f.Name[0]) + f.Name.Substring(1)));
            return sound;
        }
    }
}
