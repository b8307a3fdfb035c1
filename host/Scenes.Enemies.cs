// Scene 1's other enemies: each kind placed in a lair of its own round the start, with its class, skills, prefabs and places.
using System.Collections.Generic;
using System.Linq;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Controllers;
using CyroRia.Controllers.AI;
using CyroRia.Enviroment;
using CyroRia.Skills;
using CyroRia.Stats;
using CyroRia.VFX;
using CyroRia.World;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static partial void EnemiesContent(Transform root)
        {
            var spawnable = new List<GameObject>((GameObject[])FieldOf(typeof(S_WorldManager), "EnemyPrefabs").GetValue(WorldManagerPrefab));
            var vfx = VfxManagerPrefab;
            var effects = new List<GameObject>((GameObject[])FieldOf(vfx.GetType(), "VFXPrefabs").GetValue(vfx));
            var placed = new List<S_Character_EnemyBase>();

            // The undying champion: swings, leaps at a far hero (a slam on landing), enrages below half HP, then calls meteors
            // that leave boulders; a broken boulder throws shards.
            var champion = As<S_Character_Boss_Champion>(Enemy("UndyingChampion", EnemyType.UndyingChampion, 400, EnemyTags.Boss));
            // Its attacks by the indices its class and tree name: 1 its cleave, 3 the leap's slam, 4 the shards, 5 the meteor's strike.
            Attacks(champion, Attack("Cleave", 10, 2, 0), Attack("Cleave", 10, 2, 0), Attack("Slam", 15, 3, 3, SwingType.AreaHit),
                Attack("Shards", 5, 6, 1, SwingType.None, MissileType.Boulder), Attack("ColossalStrike", 20, 3, 3, SwingType.AreaHit));
            var enrage = Skill<SO_SkillConfig_BuffOnDemand>(SkillType.ChampionEnrage, SkillGroup.None);
            enrage.Buff = BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.ChampionEnrage, StatusEffect.None, BuffBehaviour.RefreshDuration, 600,
                0, new S_Stat(StatType.IncreasedPhysicalDamage) { Amount = 50 });
            enrage.Cooldown = 10;
            champion.Config.AvailableSkills = new SO_SkillConfig[] { enrage };
            Jumper(champion);
            Clips(champion, CastClip);
            var meteor = StandInEngine.NewPrefab("MeteorSlower").AddComponent<S_VFX_Meteor>();
            Set(meteor, "type", VFXEffect.MeteorSlower);
            Set(meteor, "_impactDelay", 1.5f);
            Set(meteor, "lifetime", 2f);    // outlives its impact
            Wire(meteor);
            effects.Add(meteor.gameObject);
            var boulder = StandInEngine.NewPrefab("MeteorBoulder").AddComponent<S_DestructibleRock>();
            Wire(boulder);
            Set(boulder, "_effect", null);   // an instantiated boulder is no pooled effect: broken, it is destroyed
            Set(champion, "_meteorBoulderPrefab", boulder.gameObject);
            Projectile(MissileType.Boulder);
            Brain(champion,
                new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.HPAboveThreshold, false, 0.5f), Is(AIDecoratorType.HasBuffOfType, false, (float)BuffType.ChampionEnrage),
                    Is(AIDecoratorType.SkillCooldownReady, true, 0) }, Actions = new[] { Action(AIActionType.UseSkillInstant, 0) } },
                new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.DistanceToEnemyLessThan, false, 6), Is(AIDecoratorType.IndexedAttackReady, true, 3),
                    Is(AIDecoratorType.RandomValueLessThan, true, 0.8f) }, Actions = new[] { Action(AIActionType.JumpAttack, 1.5f, 3) } },
                new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.InAttackRange, true, 1), Is(AIDecoratorType.IndexedAttackReady, true, 1) },
                    Actions = new[] { Action(AIActionType.IndexedAttack, 1) } });
            spawnable.Add(champion.gameObject);
            placed.Add(champion);

            // The overseer: keeps its distance from a hero who comes close and shoots bolts at one in sight, not behind it.
            var overseer = As<S_Character_Enemy_Overseer>(Enemy("Overseer", EnemyType.Unspecified, 80));
            Attacks(overseer, Attack("Bolt", 8, 12, 2, SwingType.None, MissileType.IstwanBolt));
            Brain(overseer,
                new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.DistanceToEnemyLessThan, true, 4) }, Actions = new[] { Action(AIActionType.KeepDistance, 8) } },
                new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.InLineOfSight, true), Is(AIDecoratorType.EnemyBehindBack, false), Is(AIDecoratorType.IsAttacking, false),
                    Is(AIDecoratorType.InAttackRange, true, 1), Is(AIDecoratorType.IndexedAttackReady, true, 1) }, Actions = new[] { Action(AIActionType.IndexedAttack, 1) } });
            Missiles(Missile<S_Missile>(MissileType.IstwanBolt));
            Clips(overseer, ("Attack", 0.1f, "FMOD_BowDraw", "Begin"));   // its sound's draw cue
            placed.Add(overseer);

            // The husk occultist: on entering combat it channels the sacrifice of the husk beside it (its skill casts itself); when
            // the husk dies a new one rises and the occultist falls. It casts again while its skill is ready and an ally is hurt.
            var occultist = As<S_Character_Enemy_HuskOccultist>(Enemy("HuskOccultist", EnemyType.Unspecified, 60, EnemyTags.Husk));
            var sacrifice = Skill<SO_SkillConfig_OccultSacrifice>(SkillType.OccultSacrifice, SkillGroup.None);
            sacrifice.SacrificialDamage = new S_DamageInstance { Type = DamageType.True, Amount = 20 };
            sacrifice.TickTime = 1;
            occultist.Config.AvailableSkills = new SO_SkillConfig[] { sacrifice };
            var husk = spawnable[0];
            occultist.PrefabReferences = new[] { husk };
            Clips(occultist, CastClip);
            Brain(occultist,
                new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.IsCasting, true) }, Actions = new[] { Action(AIActionType.Wait, 0.5f) } },
                new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.HasAllies, true), Is(AIDecoratorType.HasInjuredAllies, true), Is(AIDecoratorType.SkillCooldownReady, true, 0) },
                    Actions = new[] { Action(AIActionType.CastSpell, 0) } });
            placed.Add(occultist);

            // The rat king: walks to a random drain of its lair, erupts the drain nearest the hero (caustic bombs at the hero, a
            // poison pool at the drain), spawns rats on its area swings and every 5 to 7 s.
            var ratKing = As<S_Character_Boss_RatKing>(Enemy("RatKing", EnemyType.Unspecified, 400, EnemyTags.Boss, EnemyTags.Beast));
            var erupt = Skill<SO_SkillConfig_RatKingErupt>(SkillType.RatKingEruption, SkillGroup.None);
            erupt.Cooldown = 12;
            erupt.DamageOverTime = new S_DamageInstance { Type = DamageType.Decay, Amount = 3 };
            erupt.CloudDamage = new S_DotInstance { Damage = new S_DamageInstance { Type = DamageType.Decay, Amount = 3 }, DotDuration = 3 };
            ratKing.Config.AvailableSkills = new SO_SkillConfig[] { erupt };
            Clips(ratKing, CastClip);
            ratKing.Config.Attacks = new[] { Attack("Stomp", 10, 2, 1, SwingType.AreaHit) };   // its swing is an area stomp
            var kingClips = ratKing.AnimationController.GetComponent<Animator>().runtimeAnimatorController;
            kingClips.clipEvents = System.Array.ConvertAll(kingClips.clipEvents, c => c.function == "HitR" ? (c.trigger, c.time, "AreaHit", c.argument) : c);
            Brain(ratKing,
                new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.IsUncontrollable, false), Is(AIDecoratorType.IsCasting, false), Is(AIDecoratorType.SkillCooldownReady, true, 0) },
                    Actions = new[] { Action(AIActionType.CastSpell, 0) } },
                new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.RandomValueLessThan, true, 0.2f) }, Actions = new[] { Action(AIActionType.MoveToRandomObject) } });
            Projectile(MissileType.CausticBomb);
            Set(CombatManagerPrefab, "TrapPrefabs", ((GameObject[])FieldOf(CombatManagerPrefab.GetType(), "TrapPrefabs").GetValue(CombatManagerPrefab))
                .Append(Trap("CausticBombTrap", TrapType.CausticBomb)).ToArray());
            placed.Add(ratKing);

            // The matron: her arena around her throne hurts a hero outside it and shrinks with her HP, crushing balls roll at the
            // hero, her sword storm sweeps at it; below half HP she sometimes returns to her throne.
            var matron = As<S_Character_Boss_Matron>(Enemy("Matron", EnemyType.Unspecified, 400, EnemyTags.Boss));
            // An archer whose arrow-for-hire card is drawn meets her as a friend, once: she talks, cleanses a corrupted worn item,
            // drops her loot and fades, and her throne dissolves (wired at her lair).
            Set(matron, "dialogueAvailableForCharacter", PlayerCharacter.Archer);
            Set(matron, "RequiredProphecy", ProphecyCardType.ArrowForHire);
            Set(matron, "dialogueOnCompletingQuest", Dialogue("Dialogue_Matron", Node("0", "Dialogue/Matron/0", "1"), Node("1", "Dialogue/Matron/1", "", "MatronSpared")));
            Set(matron, "DialogueConsequenceBlocker", "MatronSpared");
            var arenaSkill = Skill<SO_SkillConfig_MatronArena>(SkillType.MatronArena, SkillGroup.None);
            arenaSkill.DamageOutsideOfArea = new S_DamageRange(DamageType.Magic, 5);
            arenaSkill.TickInterval = 1;
            arenaSkill.Area = 12;
            arenaSkill.MinArea = 5;
            var ball = Skill<SO_SkillConfig_MatronCrushingBall>(SkillType.MatronCrushingBall, SkillGroup.None);
            ball.DamageOnImpact = new S_DamageRange(DamageType.Physical, 15);
            ball.DamageOnCollision = new S_DamageRange(DamageType.Physical, 10);
            ball.Cooldown = 6; ball.AreaOfEffect = 2; ball.Delay = 1; ball.BallDuration = 3; ball.BallSpeed = 6;
            var storm = Skill<SO_SkillConfig_Stormseeker>(SkillType.Stormseeker, SkillGroup.None);   // her sword storm, cast as her spell 0
            storm.Damage = new S_DamageRange(DamageType.Physical, 2);
            storm.Duration = 3;
            storm.DistanceBetweenStrikes = 1;
            storm.VFXEffect = VFXEffect.ArcaneNova;
            storm.DelayOnVFX = true;
            matron.Config.AvailableSkills = new SO_SkillConfig[] { storm, arenaSkill, ball };
            matron.Config.ViewRange = 10;   // a hero walking in meets her after her audio's one-second start
            matron.gameObject.AddComponent<S_FMOD_Matron>();
            Clips(matron, CastClip);
            Brain(matron,
                new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.SkillCooldownReady, true, 0) }, Actions = new[] { Action(AIActionType.UseSkillInstant, 0) } },
                new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.HPAboveThreshold, false, 0.5f), Is(AIDecoratorType.RandomValueLessThan, true, 0.2f) },
                    Actions = new[] { Action(AIActionType.MoveToObject, 0) } });
            var arenaEffect = Effect<S_VFX_StoppableEffect>(VFXEffect.MatronArena, effects);
            arenaEffect.gameObject.AddComponent<S_Fader>();
            Effect<S_VFX_AreaStrike>(VFXEffect.RadiusIndicator, effects);
            Effect<S_VFX_TimedEffect>(VFXEffect.ArcaneNova, effects);
            var rolling = StandInEngine.NewPrefab("MatronCrushingBall").AddComponent<S_Skill_MatronCrushingBall_Effect>();
            Wire(rolling);
            effects.Add(rolling.gameObject);
            placed.Add(matron);

            // The rats' nest: while the hero is near it brings up a rat at the spawn hole nearest the hero every 3 to 6 s (at most
            // four alive), stunning itself each time; it does not move.
            var rat = Enemy("Rat", EnemyType.Unspecified, 20, EnemyTags.Beast);
            var nest = As<S_Character_Enemy_RatsNest>(Enemy("RatsNest", EnemyType.RatsNest, 150, EnemyTags.Beast));
            Set(nest, "_ratsPrefab", rat.gameObject);
            Set(nest, "_ratsSpawnLocations", Pair("RatHole", nest.transform, 2));
            Set(nest.GetComponent<S_EnemyController>(), "combatBT", Tree(new S_BehaviorNode { Actions = new[] { Action(AIActionType.Wait, 1) } }));
            Set(ratKing, "_ratsPrefab", rat.gameObject);
            spawnable.Add(nest.gameObject);
            placed.Add(nest);

            // The gargoyle: crouched and dark until combat, then it stands, glows, and leaps at the hero (a slam on landing).
            var gargoyle = As<S_Character_Enemy_Gargoyle>(Enemy("Gargoyle", EnemyType.Unspecified, 150));
            Set(gargoyle, "crouching", true);
            Attacks(gargoyle, Attack("Slam", 12, 3, 4, SwingType.AreaHit));
            Jumper(gargoyle);
            Clips(gargoyle, ("Attack", 0.2f, "FMOD_GenericEnemyAnimationEvent", "GroundAttack_Windup"), ("Attack", 0.25f, "FMOD_GenericEnemyAnimationEvent", "GroundAttack_Swing"),
                ("Attack", 0.3f, "FMOD_GenericEnemyAnimationEvent", "GroundAttack_Hit"), ("Jump", 0, "FMOD_GenericEnemyAnimationEvent", "JumpAttack_Windup"),
                ("Jump", 0.1f, "FMOD_GenericEnemyAnimationEvent", "JumpAttack_Jump"), ("Jump", 0.7f, "FMOD_GenericEnemyAnimationEvent", "JumpAttack_Land"));   // its sound's cues
            Brain(gargoyle, new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.DistanceToEnemyLessThan, false, 4), Is(AIDecoratorType.IndexedAttackReady, true, 1) },
                Actions = new[] { Action(AIActionType.JumpAttack, 1.5f, 1) } });
            placed.Add(gargoyle);
            Leaper(gargoyle, 20);

            // The husk noble: its first death is a spell instead, the noble rising black at full HP with the consumed husk's frenzy;
            // its second death bursts around it.
            var noble = As<S_Character_Enemy_HuskNoble>(Enemy("HuskNoble", EnemyType.Unspecified, 120, EnemyTags.Husk));
            Attacks(noble, Attack("Swing", 10, 2, 1), Attack("DeathBurst", 15, 3, 0, SwingType.AreaHit));
            Set(noble, "_consumedBuff", BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.Trample, StatusEffect.None, BuffBehaviour.RefreshDuration, 600,
                0, new S_Stat(StatType.MovementSpeed) { Amount = 30 }, new S_Stat(StatType.IncreasedPhysicalDamage) { Amount = 30 }));
            Clips(noble, ("CastSpell", 1, "Cast", null));
            Brain(noble, new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.InAttackRange, true, 0), Is(AIDecoratorType.IndexedAttackReady, false, 0) },
                Actions = new[] { Action(AIActionType.Guard, 1) } });   // guards between its swings
            placed.Add(noble);

            // The headmaster: casts an arcane sphere over his head that fires pebbles at the hero, keeps a ghastly inquisitor at his
            // side (another five seconds after it falls), sends three frost waves from his hall's side nearer the hero, and releases
            // spheres at 90%, 70% and 40% HP.
            var headmaster = As<S_Character_Boss_Headmaster>(Enemy("Headmaster", EnemyType.Unspecified, 400, EnemyTags.Boss));
            var sphereSkill = Skill<SO_SkillConfig_ElderArcaneSphere>(SkillType.ElderArcaneSphere, SkillGroup.None);
            sphereSkill.Damage = new S_DamageRange(DamageType.Magic, 5);
            sphereSkill.Cooldown = 12;
            var frost = Skill<SO_SkillConfig_LudwigFrostWave>(SkillType.LudwigFrostWave, SkillGroup.None);
            frost.Cooldown = 10; frost.DelayBetweenWaves = 1; frost.WaveSpeed = 6; frost.WaveWidth = 3; frost.WaveDuration = 3;
            frost.Damage = new S_DamageRange(DamageType.Frost, 10);
            headmaster.Config.AvailableSkills = new SO_SkillConfig[] { sphereSkill, frost };
            headmaster.Config.Attacks = new[] { Attack("ArcaneBolt", 8, 10, 2, SwingType.None, MissileType.IstwanBolt) };   // his sphere's pebbles fly as far
            var sphere = StandInEngine.NewPrefab("ArcaneSphere").AddComponent<S_ArcaneSphere_Effect>();
            Set(sphere, "mainSystem", sphere.gameObject.AddComponent<ParticleSystem>());
            Set(sphere, "missileTypeToLaunch", MissileType.ArcaneSpherePebble);
            Set(sphere, "missilesToShootBeforeCDStars", 5);
            Set(sphere, "cooldownBetweenMissiles", 1f);
            Missiles(Missile<S_Missile_Seeking>(MissileType.ArcaneSpherePebble));
            Effect<S_VFX_TimedEffect>(VFXEffect.FrostWave, effects);
            headmaster.PrefabReferences = new[] { sphere.gameObject };
            headmaster.CharacterVisuals.Overhead.localPosition = new Vector3(0, 3, 0);   // where the sphere appears, clear of his body
            Set(headmaster, "_arcaneSpherePrefab", sphere.gameObject);
            Set(headmaster, "_ghastlyInquisitorPrefab", Enemy("GhastlyInquisitor", EnemyType.Unspecified, 60).gameObject);
            Clips(headmaster, CastClip);
            Brain(headmaster, new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.SkillCooldownReady, true, 0), Is(AIDecoratorType.IsCasting, false) },
                Actions = new[] { Action(AIActionType.CastSpell, 0) } });
            placed.Add(headmaster);

            // Istwan: sends a line of lightning strikes ahead of him, takes to the air with five spears that he hurls before landing
            // in a nova, and when his three inquisitors have fallen and his HP drops past a threshold, raises them again.
            var istwan = Enemy("Istwan", EnemyType.Unspecified, 400, EnemyTags.Boss);
            var istwanAnimation = As<S_AnimationController_Istwan>(istwan.AnimationController);
            Set(istwan, "animationController", istwanAnimation);
            var strikes = Skill<SO_SkillConfig_IstwanLightningStrikes>(SkillType.IstwanLightningStrikes, SkillGroup.None);
            strikes.Damage = new S_DamageRange(DamageType.Lightning, 6);
            strikes.NovaDamage = new S_DamageRange(DamageType.Lightning, 5);
            strikes.AreaOverTime = Line(0, 1, 1, 1);
            strikes.DistanceBetweenStrikes = 1;
            strikes.Duration = 3;
            var holyJump = Skill<SO_SkillConfig_IstwanHolyJump>(SkillType.IstwanHolyJump, SkillGroup.None);
            holyJump.Cooldown = 15;
            holyJump.BuffWhenFlying = BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.Shrouded, StatusEffect.None, BuffBehaviour.RefreshDuration, 3);
            holyJump.FlyCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 3), new Keyframe(2, 3), new Keyframe(2.3f, 0));   // up, hover, down
            holyJump.Damage = new S_DamageRange(DamageType.Lightning, 8);
            holyJump.NovaDamage = new S_DamageRange(DamageType.Lightning, 5);
            var revive = Skill<SO_SkillConfig_IstwanRevive>(SkillType.IstwanRevive, SkillGroup.None);
            revive.Cooldown = 5;
            revive.Thresholds = new float[] { 75, 40 };
            revive.UnstunnableBuff = BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.Charge, StatusEffect.None, BuffBehaviour.RefreshDuration, 5);
            istwan.Config.AvailableSkills = new SO_SkillConfig[] { strikes, holyJump, revive };
            Attacks(istwan, Attack("LandingStrike", 12, 3, 0, SwingType.AreaHit), Attack("Landing", 12, 3, 0, SwingType.AreaHit));   // the holy jump's landing
            Clips(istwan, CastClip);
            Clips(istwan, ("LightningAttack", 0.3f, "LightningBuff", null), ("LightningAttack", 0.6f, "LightningAttack", null),
                ("HolyJump", 0.2f, "TakeOff", null), ("HolyJump", 0.4f, "AirBuff", null), ("HolyJump", 2.5f, "BeginLanding", null), ("HolyJump", 2.8f, "AreaHit", null));
            Brain(istwan,
                new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.SkillCooldownReady, true, 2) }, Actions = new[] { Action(AIActionType.CastSpell, 2) } },
                new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.SkillCooldownReady, true, 1), Is(AIDecoratorType.DistanceToEnemyLessThan, true, 10) },
                    Actions = new[] { Action(AIActionType.UseSkillInstant, 1) } },
                new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.SkillCooldownReady, true, 0), Is(AIDecoratorType.InLineOfSight, true) },
                    Actions = new[] { Action(AIActionType.UseSkillInstant, 0) } });
            foreach (var effect in new[] { VFXEffect.IstwanAura, VFXEffect.LightningNova, VFXEffect.WindfurySpammable, VFXEffect.IstwanReviveAOE, VFXEffect.ReviveTarget })
                Effect<S_VFX_TimedEffect>(effect, effects);
            placed.Add(istwan);

            Effect<S_VFX_StoppableEffect>(VFXEffect.AdjustableRadiusIndicator, effects);   // where the tentacle's spikes land
            Set(vfx, "VFXPrefabs", effects.ToArray());
            Set(WorldManagerPrefab, "EnemyPrefabs", spawnable.ToArray());
            var lairs = Lairs(placed);
            // The places the kinds' fields name, in their lairs: the husk to sacrifice, the rat king's drains (where it walks and
            // rats come up), the matron's throne.
            var target = Object.Instantiate(husk, lairs[2].transform);
            target.transform.localPosition = new Vector3(0, 0, 3);
            target.GetComponent<S_Character_EnemyBase>().CharacterID = lairs[2].name + "_Husk";
            Set(lairs[2].GetComponentInChildren<S_Character_Enemy_HuskOccultist>(true), "sacrificeTarget", target.GetComponent<S_Character>());
            var drains = new S_SewegeDrain[3];
            for (int i = 0; i < drains.Length; i++)
            {
                drains[i] = new GameObject("Drain" + i).AddComponent<S_SewegeDrain>();
                drains[i].transform.SetParent(lairs[3].transform, false);
                drains[i].transform.localPosition = Quaternion.Euler(0, 120 * i, 0) * new Vector3(0, 0, 8);
                Wire(drains[i]);
            }
            var king = lairs[3].GetComponentInChildren<S_Character_Boss_RatKing>(true);
            Set(king, "_drains", drains);
            Set(king, "_ratsSpawnLocations", System.Array.ConvertAll(drains, d => d.transform));
            Set(king.GetComponent<S_EnemyController>(), "referenceTransforms", System.Array.ConvertAll(drains, d => d.transform));
            var throne = new GameObject("Throne").transform;
            throne.SetParent(lairs[4].transform, false);
            var queen = lairs[4].GetComponentInChildren<S_Character_Boss_Matron>(true);
            Set(queen, "_arenaCenter", throne);
            Set(queen.GetComponent<S_EnemyController>(), "referenceTransforms", new[] { throne });
            // Her throne dissolves as her friendly meeting ends.
            var seat = throne.gameObject.AddComponent<S_MatronThrone>();
            Set(seat, "Curve", Ramp());
            Set(seat, "Mesh", throne.gameObject.AddComponent<MeshRenderer>());
            Set(seat, "_corporealMaterial", new Material((Shader)null));
            Set(seat, "_dissolveMaterial", new Material((Shader)null));
            queen.OnDialogueCompleted.AddListener(seat.Dissapear);   // scene: the matron's OnDialogueCompleted calls the throne's Dissapear
            // The headmaster's hall: where spheres fly and inquisitors rise, and two rows of frost wave origins facing across it.
            Transform Place(string name, Vector3 at, float facing = 0)
            {
                var t = new GameObject(name).transform;
                t.SetParent(lairs[8].transform, false);
                t.localPosition = at;
                t.localRotation = Quaternion.Euler(0, facing, 0);
                return t;
            }
            var master = lairs[8].GetComponentInChildren<S_Character_Boss_Headmaster>(true);
            Set(master, "_sphereTargetLocations", new[] { Place("SphereTarget0", new Vector3(-6, 0, 0)), Place("SphereTarget1", new Vector3(6, 0, 0)), Place("SphereTarget2", new Vector3(0, 0, 6)) });
            Set(master, "_firstInquisitorSpawnLocation", Place("InquisitorSpawn", new Vector3(3, 0, 0)));
            Set(master, "_inquisitorsSpawnLocations", new[] { Place("InquisitorSpawn0", new Vector3(-4, 0, 4)), Place("InquisitorSpawn1", new Vector3(4, 0, 4)) });
            Set(master, "_frostWaveOrigins", new[] { Place("FrostWaveW0", new Vector3(-10, 0, -4), 90), Place("FrostWaveW1", new Vector3(-10, 0, 0), 90),
                Place("FrostWaveW2", new Vector3(-10, 0, 4), 90), Place("FrostWaveE0", new Vector3(10, 0, -4), -90), Place("FrostWaveE1", new Vector3(10, 0, 0), -90),
                Place("FrostWaveE2", new Vector3(10, 0, 4), -90) });   // three waves from one side
            // Istwan's three inquisitors, his allies from the start.
            var inquisitors = new List<S_Character>();
            for (int i = 0; i < 3; i++)
            {
                var inquisitor = Object.Instantiate((GameObject)FieldOf(master.GetType(), "_ghastlyInquisitorPrefab").GetValue(master), lairs[9]).GetComponent<S_Character_EnemyBase>();
                inquisitor.transform.localPosition = Quaternion.Euler(0, 120 * i, 0) * new Vector3(0, 0, 3);
                inquisitor.CharacterID = lairs[9].name + "_Inquisitor" + i;
                inquisitors.Add(inquisitor);
            }
            Set(lairs[9].GetComponentInChildren<S_Character_EnemyBase>(true), "startingAllies", inquisitors);
        }

        static T Effect<T>(VFXEffect type, List<GameObject> effects) where T : Component
        {
            var e = StandInEngine.NewPrefab(type.ToString()).AddComponent<T>();
            Set(e, "type", type);
            Wire(e);
            if (e is S_VFX_AreaStrike strike) strike.fmodScript.vfxSoundCue = Ev("event:/VFX/" + type);   // the strike's sound
            effects.Add(e.gameObject);
            return e;
        }

        /// <summary>A lobbed projectile of that type among the combat manager's missiles.</summary>
        static S_Projectile Projectile(MissileType type)
        {
            var p = StandInEngine.NewPrefab(type.ToString()).AddComponent<S_Projectile>();
            Set(p, "MissileType", type);
            Set(p, "MissileCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0)));
            Wire(p);
            Missiles(p.gameObject);
            return p;
        }

        static void Missiles(GameObject missile)
        {
            var all = new List<GameObject>((GameObject[])FieldOf(CombatManagerPrefab.GetType(), "MisslePrefabs").GetValue(CombatManagerPrefab));
            all.Add(missile);
            Set(CombatManagerPrefab, "MisslePrefabs", all.ToArray());
        }

        /// <summary>Turns a component the shared builder made into its own subclass, its fields kept and the subclass's own filled.</summary>
        static T As<T>(Component made) where T : Component
        {
            var enemy = made.gameObject.AddComponent<T>();
            for (var t = made.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    f.SetValue(enemy, f.GetValue(made));
            Object.DestroyImmediate(made);
            Wire(enemy);
            return enemy;
        }

        /// <summary>Attacks after the builder's swing (index 0), in the indices the class and its tree name.</summary>
        static void Attacks(S_Character_EnemyBase enemy, params S_AttackConfig[] more)
        {
            var all = new List<S_AttackConfig>(enemy.Config.Attacks);
            all.AddRange(more);
            enemy.Config.Attacks = all.ToArray();
        }

        static S_AttackConfig Attack(string name, float damage, float range, float cooldown, SwingType swing = SwingType.SwingLeftToRight, MissileType missile = MissileType.None) =>
            new S_AttackConfig { Name = name, AttackDelay = 0, AttackCooldown = cooldown, Subattacks = new[] { new S_SubattackConfig { DamageRanges = new[] { new S_DamageRange(DamageType.Physical, damage) },
                AttackRange = range, AreaOfEffect = swing == SwingType.AreaHit ? range : 0, SwingType = swing, MissileType = missile, BuffsAppliedOnHit = new SO_BaseBuff[0] } } };

        /// <summary>A jump along a plain arc that takes off on the jump clip's wind-up event and lands 0.6 s later; the clip's
        /// area hit and end events follow the landing, its state tagged attacking while it plays so that the landing's attack ends
        /// with it.</summary>
        static void Jumper(S_Character_EnemyBase enemy)
        {
            var controller = enemy.AnimationController.GetComponent<Animator>().runtimeAnimatorController;
            controller.states = [.. controller.states, ("Jump", 1, "Attacking")];
            var jump = ScriptableObject.CreateInstance<SO_EventBasedJump>();
            jump.JumpCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
            jump.JumpTime = 0.6f;
            Set(enemy, "jumpingConfig", jump);
            Clips(enemy, ("Jump", 0.1f, "AttackWindup", null), ("Jump", 0.8f, "AreaHit", null), ("Jump", 1, "AttackDone", null));
        }

        /// <summary>In place of the jumper's clip-timed jump, one along the same arc that takes off at once and lasts its length
        /// over the forward speed.</summary>
        static void Leaper(S_Character_EnemyBase enemy, float forwardSpeed)
        {
            var leap = ScriptableObject.CreateInstance<SO_JumpTrajectory>();
            leap.JumpCurve = ((SO_EventBasedJump)Get(enemy, "jumpingConfig")).JumpCurve;
            leap.JumpForwardVelocity = forwardSpeed;
            Set(enemy, "jumpingConfig", leap);
        }

        /// <summary>The spell clip: its cast event half-way, its end event at its end.</summary>
        static readonly (string, float, string, object)[] CastClip = { ("CastSpell", 0.5f, "Cast", null), ("CastSpell", 1, "CastEnd", null) };

        /// <summary>Clips of the enemy's own controller beside the builder's: the trigger that starts each, the event it sends and the event's argument.</summary>
        static void Clips(S_Character_EnemyBase enemy, params (string, float, string, object)[] clips)
        {
            var controller = enemy.AnimationController.GetComponent<Animator>().runtimeAnimatorController;
            controller.clipEvents = [.. controller.clipEvents, .. clips];
            if (clips.Any(c => c.Item1 == "CastSpell")) controller.states = [.. controller.states, ("CastSpell", 1, "Casting")];   // its cast state
        }

        static S_BehaviorDecorator Is(AIDecoratorType type, bool ticked, params float[] values) => new S_BehaviorDecorator(type) { Ticked = ticked, Values = values };

        /// <summary>The combat tree: in combat, the kind's own nodes in order, then the builder's swing in range and walk to the hero.</summary>
        static void Brain(S_Character_EnemyBase enemy, params S_BehaviorNode[] nodes)
        {
            var all = new List<S_BehaviorNode> { new S_BehaviorNode { Decorators = new[] { new S_BehaviorDecorator(AIDecoratorType.InCombat) } } };
            all.AddRange(nodes);
            all.Add(new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.InAttackRange, true, 0), Is(AIDecoratorType.AnyAttackReady, true) }, Actions = new[] { Action(AIActionType.MainAttack) } });
            all.Add(new S_BehaviorNode { Actions = new[] { Action(AIActionType.MoveToEnemy, 1.5f) } });
            var children = new int[all.Count - 1];
            for (int i = 0; i < children.Length; i++) children[i] = i + 1;
            all[0].ChildNodes = children;
            Set(enemy.GetComponent<S_EnemyController>(), "combatBT", Tree(all.ToArray()));
        }

        /// <summary>Where each lair stands from the start, its bearing and distance: clear of the road along the x axis and of the
        /// side road south of it (the first three beyond that road), far enough apart that walking straight out to one passes none
        /// of the others' wake radius.</summary>
        static readonly (float bearing, float distance)[] LairPlaces = { (150, 90), (165, 90), (180, 90), (210, 45), (240, 45), (300, 45), (330, 45), (0, 45), (30, 45), (60, 45) };

        /// <summary>A lair per enemy: a scene root holding the placed enemy (its ID the key its death is saved under), asleep until
        /// the hero walks into the trigger sphere around it.</summary>
        static Transform[] Lairs(List<S_Character_EnemyBase> enemies)
        {
            var lairs = new Transform[enemies.Count];
            for (int i = 0; i < enemies.Count; i++)
            {
                var at = Quaternion.Euler(0, LairPlaces[i].bearing, 0) * new Vector3(0, 0, LairPlaces[i].distance);
                lairs[i] = new GameObject("Lair_" + enemies[i].name).transform;
                lairs[i].SetParent(Root("Lair_" + enemies[i].name + "_Wake").transform, false);
                lairs[i].position = at;
                lairs[i].gameObject.SetActive(false);
                Object.Instantiate(enemies[i].gameObject, lairs[i]).GetComponent<S_Character_EnemyBase>().CharacterID = lairs[i].name;
                var wake = new GameObject("Wake").AddComponent<SphereCollider>();
                wake.transform.SetParent(lairs[i].parent, false);
                wake.transform.position = at;
                wake.radius = 20;
                wake.isTrigger = true;
                var lair = lairs[i].gameObject;
                wake.gameObject.AddComponent<S_TriggerEvent>().OnPlayerEnter.AddListener(() => lair.SetActive(true));   // the scene's wiring: the trigger wakes the lair
            }
            return lairs;
        }
    }
}
