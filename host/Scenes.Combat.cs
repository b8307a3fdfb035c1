// Scene 1's combat content: the combat manager's layers, buffs and sweeps, the enemies the run spawns and the darkness arena's cast.
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Controllers;
using CyroRia.Controllers.AI;
using CyroRia.Inventory;
using CyroRia.Skills;
using CyroRia.Stats;
using CyroRia.UI;
using CyroRia.VFX;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        const int EnemiesLayer = 6, PlayerLayer = 7;

        static partial void CombatContent(Transform root)
        {
            var camera = (S_CameraController)_shared[typeof(S_CameraController)];
            var view = ScriptableObject.CreateInstance<SO_CameraSettings>();
            view.ScrollAngleCurve = Line(0, 50, 1, 60);
            view.FovTransitionCurve = Line(0, 0, 1, 1);
            view.ShakingPeriodCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
            view.ShakingFalloff = Line(0, 1, 1, 0);
            view.FalloffWithDistance = Line(0, 1, 30, 0);
            Set(camera, "cameraSettings", view);
            Wire(camera);
            // The combat pop-ups: enemy health bars, damage numbers and the target reticle.
            var floating = ((GameObject)FieldOf(typeof(S_UI_IngameUI), "FloatingDisplaysControllerPrefab").GetValue(IngameUIPrefab)).GetComponent<S_UI_FloatingDisplaysController>();
            Set(floating, "healthBarPrefab", Wired<S_UI_EnemyHPDisplay>("EnemyHPDisplay").gameObject);
            Set(floating, "damagePrefab", Wired<S_UI_IngameTextDisplay>("DamageText").gameObject);
            // The reticle fades its own root in and out: the pool keeps that root inactive until shown.
            var reticle = Pooled<S_UI_SelectionReticle>("SelectionReticle");
            Set(reticle, "holder", reticle.gameObject.AddComponent<S_UI_FadeInOut>());
            Wire(reticle);
            Set(floating, "selectionReticlePrefab", reticle.gameObject);

            // The death screen and the character sheet start hidden (while shown they block the hero's input).
            Hidden("OnscreenMessagesCanvasPrefab", "holder");
            Hidden("CharacterDisplayControllerPrefab", "holder");
            // One portrait per hero for the "character unlocked" message (a run with a newly unlocked hero shows it).
            var messages = ((GameObject)FieldOf(typeof(S_UI_IngameUI), "OnscreenMessagesCanvasPrefab").GetValue(IngameUIPrefab)).GetComponent<S_UI_OnscreenMessagesCanvas>();
            Set(FieldOf(messages.GetType(), "_characterUnlockedDisplay").GetValue(messages), "_characterSprites", new Sprite[System.Enum.GetValues(typeof(PlayerCharacter)).Length]);

            // The attack effects the combat manager's sweeps play, and the XP and coin drops that fly to the hero.
            var vfx = VfxManagerPrefab;
            var effects = new System.Collections.Generic.List<GameObject>((GameObject[])FieldOf(vfx.GetType(), "VFXPrefabs").GetValue(vfx) ?? new GameObject[0]);
            foreach (var (effect, type) in new[] { (VFXEffect.SlashSweep, typeof(S_VFX_SlashEffect)), (VFXEffect.AreaStrike, typeof(S_VFX_AreaStrike)),
                (VFXEffect.StabAttack, typeof(S_VFX_StabAttack)), (VFXEffect.SlashShockwave, typeof(S_VFX_AreaStrike)) })
            {
                var e = (S_VFX_TimedEffect)StandInEngine.NewPrefab(effect.ToString()).AddComponent(type);
                Set(e, "type", effect);
                Wire(e);
                if (e is S_VFX_AreaStrike strike) strike.fmodScript.vfxSoundCue = Ev("event:/VFX/" + effect);   // the strike's sound
                effects.Add(e.gameObject);
            }
            var blood = StandInEngine.NewPrefab("BloodSplatter").AddComponent<S_VFX_TimedEffect>();
            Set(blood, "type", VFXEffect.BloodSplatterRegular);
            Set(blood, "_effect", blood.gameObject.AddComponent<UnityEngine.VFX.VisualEffect>());
            Wire(blood);
            effects.Add(blood.gameObject);
            Set(vfx, "VFXPrefabs", effects.ToArray());
            Set(vfx, "XPDropPrefab", Drop<S_XP_Drop>("XPDrop"));
            Set(vfx, "GoldDropPrefab", Drop<S_Coin_Drop>("GoldDrop"));

            var cm = CombatManagerPrefab;
            Set(cm, "CombatMask", (LayerMask)((1 << EnemiesLayer) | (1 << PlayerLayer)));
            Set(cm, "AreaSweepPrafab", Pooled<S_AreaSweep>("AreaSweep").gameObject);
            Set(cm, "AreaGrowPrafab", Pooled<S_AreaGrow>("AreaGrow").gameObject);
            Set(cm, "BoxSweepPrefab", Pooled<S_BoxSweep>("BoxSweep").gameObject);
            // The arrow that the bow's attack launches: it flies straight, its trigger collider touches nothing, its sweep finds what it hits.
            var arrow = StandInEngine.NewPrefab("Arrow").AddComponent<S_Missile>();
            Set(arrow, "MissileType", MissileType.Arrow);
            var body = arrow.gameObject.AddComponent<Rigidbody>();
            body.useGravity = false;
            Set(arrow, "Rigidbody", body);
            var tip = arrow.gameObject.AddComponent<SphereCollider>();
            tip.isTrigger = true;
            Set(arrow, "Collider", tip);
            Set(arrow, "SweepRadius", 0.3f);
            Wire(arrow);
            Set(cm, "MisslePrefabs", new[] { arrow.gameObject });
            Set(cm, "TrapPrefabs", new[] { Trap("FlameStrikeTrap", TrapType.FlameStrike) });
            Set(cm, "AvailableBuffs", Buffs());

            var scaling = ScriptableObject.CreateInstance<SO_StatScaling>();
            scaling.LevelCurve = Line(1, 10, 100, 1000);  // 10 XP per level
            scaling.GlobalStartingStats = new[] { new S_Stat(StatType.DashCount) { Amount = 1 } };
            scaling.StatsPerLevel = new[] { new S_Stat(StatType.HitPoints) { Amount = 10 } };
            var dashBuff = ScriptableObject.CreateInstance<SO_DamageAbsorptionBuff>();
            BuffConfig(dashBuff, BuffType.Dash, StatusEffect.None, BuffBehaviour.RefreshDuration, 0.3f);
            dashBuff.CountsAs = SO_DamageAbsorptionBuff.DamageAbsorptionType.Dodged;
            var dash = ScriptableObject.CreateInstance<SO_SkillConfig_Dash>();
            dash.SkillType = SkillType.Dash;
            dash.DashBuff = dashBuff;
            Set(SkillsGeneratorPrefab, "dashConfig", dash);
            var pool = FirstSkills();
            var necrosis = pool[0];
            // The Wildheart's verdal: a spirit's choice at levels 2 and 4, each spirit adding its stats.
            var verdal = Skill<SO_SkillConfig_Verdal>(SkillType.Verdal, SkillGroup.None);
            verdal.LevelsAtWhichChoicesAppear = new[] { 2, 4 };
            verdal.Bonuses = System.Array.ConvertAll((VerdalSpirits[])System.Enum.GetValues(typeof(VerdalSpirits)), v => new SO_SkillConfig_Verdal.VerdalBonuses
                { Spirit = v, BaseStatBonuses = new S_BaseStat[0], StatBonuses = new[] { new S_Stat(StatType.Armor) { Amount = 5 + (int)v } } });
            Set(SkillsGeneratorPrefab, "verdalConfig", verdal);
            Set(HeroPrefabs[(int)PlayerCharacter.Wildheart], "StartingSkills", new SO_SkillConfig[] { verdal });
            Set(SkillsGeneratorPrefab, "skillsPool", pool);
            foreach (var hero in HeroPrefabs)
            {
                if (hero == null) continue;
                hero.gameObject.layer = PlayerLayer;
                Set(hero, "StatScalingConfig", scaling);
                Set(hero, "animationController", Animated(hero.gameObject, typeof(S_AnimationController_Player), hero.PlayerCharacter == PlayerCharacter.Archer ? "Shoot" : "Hit"));
                var circle = new GameObject("DashCircle", typeof(MeshRenderer));
                circle.transform.SetParent(hero.transform, false);
                Set(hero, "dashCircle", circle.transform);
            }

            var husk = Enemy("Husk", EnemyType.Unspecified, 100, EnemyTags.Husk);
            Clips(husk, ("Attack", 0.2f, "FMOD_GenericAttackStart", "MaceAttack_Begin"), ("Attack", 0.3f, "FMOD_GenericAttackStart", "MaceAttack_Hit"));   // its mace swing's cues
            var boss = Enemy("EldritchGod", EnemyType.EldritchGod, 500, EnemyTags.Boss, EnemyTags.DarknessEnemy);
            var shadow = Enemy("Shadow", EnemyType.Unspecified, 50, EnemyTags.DarknessEnemy);
            var tentacle = Enemy("EldritchTentacle", EnemyType.EldritchTentacle, 200, EnemyTags.DarknessEnemy);
            // Its attack 1, from afar every 5 s, throws spikes that land round the hero.
            var spikes = Skill<SO_SkillConfig_TentacleSpikes>(SkillType.TentacleSpikes, SkillGroup.None);
            spikes.MissileType = MissileType.TentacleSpike;
            spikes.AttackIndex = 1;
            spikes.SpikesCount = 3;
            tentacle.Config.AvailableSkills = new SO_SkillConfig[] { spikes };
            Attacks(tentacle, Attack("Spikes", 3, 8, 5, SwingType.None));
            Clips(tentacle, ("Attack", 0.1f, "FMOD_GenericEnemyAnimationEvent", "RangedAttack_Windup"), ("Attack", 0.2f, "FMOD_GenericEnemyAnimationEvent", "RangedAttack_Begin"));
            Brain(tentacle, new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.InAttackRange, true, 1), Is(AIDecoratorType.IndexedAttackReady, true, 1) },
                Actions = new[] { Action(AIActionType.IndexedAttack, 1) } });
            Missiles(Missile<S_Missile_Seeking>(MissileType.TentacleSpike));
            Set(WorldManagerPrefab, "EnemyPrefabs", new[] { husk.gameObject, boss.gameObject, tentacle.gameObject });

            var arena = DarknessArenaPrefab;
            arena.transform.position = new Vector3(-200, 0, -200);
            var darkness = ScriptableObject.CreateInstance<SO_DarknessConfig>();
            darkness.FirstDarknessEncounterConsequence = "FirstDarknessEncounter";
            darkness.DamagePerTick = new S_DamageInstance { Type = DamageType.True, Amount = 1 };
            darkness.DamagePerTickIncrement = new S_DamageInstance { Type = DamageType.True, Amount = 1 };
            Set(arena, "_config", darkness);
            // From the second encounter on, flame strikes: a wind-up where the hero stands, then a blast and a burning trap there.
            var windup = StandInEngine.NewPrefab("FlameStrikeWindup").AddComponent<S_VFX_StoppableEffect>();
            Set(windup, "type", VFXEffect.FlameStrikeWindup);
            Wire(windup);
            effects.Add(windup.gameObject);
            Set(vfx, "VFXPrefabs", effects.ToArray());
            Set(arena, "_flameStrikeWindupVFX", VFXEffect.FlameStrikeWindup);
            Set(arena, "_flameStrikeCooldown", new FloatRange { Min = 3, Max = 3 });
            Set(arena, "_flameStrikeWindupTime", 1f);
            Set(arena, "_flameStrikeAOE", 3f);
            Set(arena, "_flameStrikeInitialDamage", new S_DamageRange(DamageType.Fire, 10));
            Set(arena, "_flameStrikeDot", new S_DotInstance { Damage = new S_DamageInstance { Type = DamageType.Fire, Amount = 10 }, DotDuration = 5 });
            Set(arena, "_flameStrikeTrap", TrapType.FlameStrike);
            Set(arena, "_skillToAddOnLevel2", necrosis);      // from the third, the boss's aura strikes the hero near it
            Set(arena, "_enemyBoss", boss.gameObject);
            Set(arena, "_shadowEnemyPrefab", shadow.gameObject);
            Set(arena, "_enemyTentacle", tentacle.gameObject);
            Set(arena, "_enemySpawnPoints", Pair("TentacleSpawn", arena.transform, 8));
            ((Transform)FieldOf(arena.GetType(), "_darknessCamera").GetValue(arena)).gameObject.AddComponent<Camera>();
            new GameObject("FmodDarknessOffset").transform.SetParent(root, false);   // the arena's audio returns its listener here
            ((Transform)FieldOf(arena.GetType(), "_enemySpawnPosition").GetValue(arena)).localPosition = new Vector3(0, 0, 10);
        }

        static void Hidden(string uiPrefab, string holder)
        {
            var screen = ((GameObject)FieldOf(typeof(S_UI_IngameUI), uiPrefab).GetValue(IngameUIPrefab)).GetComponent<MonoBehaviour>();
            ((Component)FieldOf(screen.GetType(), holder).GetValue(screen)).gameObject.SetActive(false);
        }

        /// <summary>The skills a run offers first: one that strikes on its own timer, one that chills on hit, two that add stats
        /// (levels and growth past them). Both scenes' skills generators hold them.</summary>
        static SO_SkillConfig[] FirstSkills()
        {
            var necrosis = Skill<SO_SkillConfig_NecrosisAura>(SkillType.NecrosisAura, SkillGroup.None);
            necrosis.Area = 6;
            necrosis.TickInterval = 1;
            necrosis.Levels = new[] { new SO_SkillConfig_NecrosisAura.NecrosisAuraLevel { BaseDamage = 4, BonusDamagePerTick = 1 },
                new SO_SkillConfig_NecrosisAura.NecrosisAuraLevel { BaseDamage = 6, BonusDamagePerTick = 1 } };
            necrosis.ScalingPastMaxLevel = new SO_SkillConfig_NecrosisAura.NecrosisAuraLevel { BaseDamage = 1, BonusDamagePerTick = 0.5f };
            var frostbite = Skill<SO_SkillConfig_Frostbite>(SkillType.Frostbite, SkillGroup.Cryomancer);    // chills what its owner hits
            frostbite.Levels = new[] { new SO_SkillConfig_Frostbite.FrostbiteLevel { ChanceToChill = 100, Stats = new S_Stat[0] } };
            frostbite.ScalingPastMaxLevel = new SO_SkillConfig_Frostbite.FrostbiteLevel { ChanceToChill = 0, Stats = new S_Stat[0] };
            return new SO_SkillConfig[] { necrosis, frostbite,
                Passive(SkillType.Ricochet, StatType.ProjectilesChain, 1, 2, 1), Passive(SkillType.AncientKnowledge, StatType.IncreasedSkillDamage, 10, 15, 5) };
        }

        static T Skill<T>(SkillType type, SkillGroup group) where T : SO_SkillConfig
        {
            var c = ScriptableObject.CreateInstance<T>();
            c.name = type.ToString();
            c.SkillType = type;
            c.SkillGroup = group;
            c.SkillTags = new System.Collections.Generic.List<SkillTags>();
            return c;
        }

        /// <summary>A stat skill: level 1 and 2 values of the stat, and the addition per level past them.</summary>
        static SO_SkillConfig_PassiveStatIncrease Passive(SkillType type, StatType stat, float level1, float level2, float past)
        {
            var c = Skill<SO_SkillConfig_PassiveStatIncrease>(type, SkillGroup.None);
            SO_SkillConfig_PassiveStatIncrease.PassiveStatLevel L(float v) => new SO_SkillConfig_PassiveStatIncrease.PassiveStatLevel { Stats = new[] { new S_Stat(stat) { Amount = v } } };
            c.Levels = new[] { L(level1), L(level2) };
            c.ScalingPastMaxLevel = L(past);
            return c;
        }

        static GameObject Drop<T>(string name) where T : S_EnemyDrop
        {
            var d = StandInEngine.NewPrefab(name).AddComponent<T>();
            Set(d, "rb", d.gameObject.AddComponent<Rigidbody>());
            Set(d, "speedCurve", Line(0, 0, 1, 1));
            Wire(d);
            return d.gameObject;
        }

        /// <summary>A trap prefab the combat manager plants: a trigger sphere whose stayers take its damage over time.</summary>
        static GameObject Trap(string name, TrapType type)
        {
            var trap = StandInEngine.NewPrefab(name).AddComponent<S_Trap>();
            var area = trap.gameObject.AddComponent<SphereCollider>();
            area.isTrigger = true;
            Set(trap, "col", area);
            trap.Type = type;
            trap.TrapEffectType = TrapEffectType.Dot;
            Wire(trap);
            return trap.gameObject;
        }

        /// <summary>Two places under parent, x to its right and to its left.</summary>
        static Transform[] Pair(string name, Transform parent, float x)
        {
            var points = new Transform[2];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = new GameObject(name + i).transform;
                points[i].SetParent(parent, false);
                points[i].localPosition = new Vector3(i == 0 ? x : -x, 0, 0);
            }
            return points;
        }

        /// <summary>The combat manager's buffs, which the skills' configs name (the menu's skills generator holds the same configs).</summary>
        static SO_BaseBuff[] Buffs()
        {
            var chill = ScriptableObject.CreateInstance<SO_ChilledDebuff>();
            // The chill instance stacks and freezes by itself: its asset names no behaviour for the base switch.
            BuffConfig(chill, BuffType.Chilled, StatusEffect.Chilled, BuffBehaviour.None, 4, 3, new S_Stat(StatType.MovementSpeed) { Amount = -20 });
            chill.AppliedStatsToBosses = new[] { new S_Stat(StatType.MovementSpeed) { Amount = -10 } };
            return new SO_BaseBuff[]
            {
                chill,
                BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.Frozen, StatusEffect.Frozen, BuffBehaviour.RefreshDuration, 2),
                BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.Thawed, StatusEffect.Thawed, BuffBehaviour.RefreshDuration, 3),
                BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.Stunned, StatusEffect.Stunned, BuffBehaviour.RefreshDuration, 1),
                BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.Shocked, StatusEffect.Shocked, BuffBehaviour.AddAndRefresh, 4, 5),
                BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.Exposed, StatusEffect.Exposed, BuffBehaviour.RefreshDuration, 4, 0, new S_Stat(StatType.AllResistances) { Amount = -10 }),
                BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.Blind, StatusEffect.Blind, BuffBehaviour.RefreshDuration, 3),
                BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.PotionOfInsight, StatusEffect.None, BuffBehaviour.RefreshDuration, 60),
                Dot(BuffType.Burning, StatusEffect.Burning, DamageType.Fire),
                Dot(BuffType.Bleeding, StatusEffect.Bleeding, DamageType.Physical),
                Dot(BuffType.DotPoison, StatusEffect.Poisoned, DamageType.Decay),
            };
        }

        static T Pooled<T>(string name) where T : Component => StandInEngine.NewPrefab(name).AddComponent<T>();

        static T Wired<T>(string name) where T : Component
        {
            var c = Pooled<T>(name);
            Wire(c);
            return c;
        }

        static SO_BaseBuff BuffConfig(SO_BaseBuff b, BuffType type, StatusEffect effect, BuffBehaviour behaviour, float duration, int maxStacks = 0, params S_Stat[] stats)
        {
            b.name = type.ToString();
            b.BuffType = type; b.StatusEffect = effect; b.BuffBehaviour = behaviour; b.Duration = duration; b.MaxStacks = maxStacks; b.AppliedStats = stats;
            return b;
        }

        static SO_DamageDebuff Dot(BuffType type, StatusEffect effect, DamageType damage)
        {
            var d = ScriptableObject.CreateInstance<SO_DamageDebuff>();
            BuffConfig(d, type, effect, BuffBehaviour.AddStack, 3);
            d.DamageInstances = new[] { new S_DamageInstance { Type = damage, Amount = 2 } };
            return d;
        }

        /// <summary>An enemy prefab: body, animator with the attack parameters, a brain that idles until it perceives the hero,
        /// then walks up to it and swings its one melee attack.</summary>
        static S_Character_EnemyBase Enemy(string name, EnemyType type, float hp, params EnemyTags[] tags)
        {
            var config = ScriptableObject.CreateInstance<SO_EnemyControllerConfig>();
            config.CharacterName = name;
            config.Tags = tags;
            config.MaxHP = hp;
            config.MinXP = 5; config.MaxXP = 5;
            config.LootTable = DropTable(2, (1, Resources.Load<ScriptableObject>("Items/StrayStar")), (1, LootTable));  // a stray star drops as coins, the loot table as an item
            config.Attacks = new[] { new S_AttackConfig { Name = "Swing", AttackDelay = 0, AttackCooldown = 1,
                Subattacks = new[] { new S_SubattackConfig { DamageRanges = new[] { new S_DamageRange(DamageType.Physical, 10) }, SwingType = SwingType.SwingLeftToRight, BuffsAppliedOnHit = new SO_BaseBuff[0] } } } };

            var go = StandInEngine.NewPrefab(name);
            go.layer = EnemiesLayer;
            var animation = Animated(go, typeof(S_AnimationController), "HitR");   // the swing's left-to-right hit
            var ai = go.AddComponent<S_EnemyController>();
            Set(ai, "idleBT", Tree(new S_BehaviorNode { Actions = new[] { Action(AIActionType.Wait, 1) } }));
            Set(ai, "combatBT", Tree(
                new S_BehaviorNode { Decorators = new[] { new S_BehaviorDecorator(AIDecoratorType.InCombat) }, ChildNodes = new[] { 1, 2 } },
                new S_BehaviorNode { Decorators = new[] { new S_BehaviorDecorator(AIDecoratorType.InAttackRange) { Values = new[] { 0f } },
                    new S_BehaviorDecorator(AIDecoratorType.AnyAttackReady) { Values = new float[0] } }, Actions = new[] { Action(AIActionType.MainAttack) } },
                new S_BehaviorNode { Actions = new[] { Action(AIActionType.MoveToEnemy, 1.5f) } }));
            var enemy = (S_Character_EnemyBase)go.AddComponent(type == EnemyType.EldritchTentacle ? typeof(S_Character_Enemy_Tentacle) : typeof(S_Character_EnemyBase));
            Set(enemy, "enemyType", type);
            Set(enemy, "config", config);
            Set(enemy, "characterID", "");
            Set(enemy, "rb", go.AddComponent<Rigidbody>());
            Set(enemy, "capsuleCollider", go.AddComponent<CapsuleCollider>());
            Set(enemy, "animationController", animation);
            Wire(enemy);
            Wire(ai);
            // The selection circle sits under the visuals with its own material, as the visuals look it up by name.
            var circle = new GameObject("SelectionCircle").AddComponent<MeshRenderer>();
            circle.sharedMaterial = new Material(Shader.Find("SelectionCircle"));
            circle.transform.SetParent(enemy.CharacterVisuals.transform, false);
            Set(enemy, "selectionCircle", circle.transform);
            return enemy;
        }

        /// <summary>A "Model" child with an animator whose controller has the attack parameters, the attack clip (windup, the hit event given, done),
        /// the death clip (drop), the attacking and blocking states, the walk (a step of each foot) while its speeds are non-zero, left at death
        /// or stun, and the animation controller of that type.</summary>
        static S_AnimationController Animated(GameObject go, System.Type type, string hit)
        {
            var controller = new RuntimeAnimatorController();
            // Only the hero's controller chains attacks with the AttackFlow bool, which its input clears.
            controller.parameters = System.Array.ConvertAll(type == typeof(S_AnimationController_Player) ? new[] { "Attack", "AttackFlow", "AttackIndex" } : new[] { "Attack", "AttackIndex" },
                n => new AnimatorControllerParameter { name = n });
            controller.clipEvents = new (string, float, string, object)[] { ("Attack", 0.2f, "AttackWindup", null), ("Attack", 0.3f, hit, null), ("Attack", 0.5f, "AttackDone", null), ("Dead", 1f, "Drop", null),
                ("Locomotion", 0.3f, "FootL", null), ("Locomotion", 0.6f, "FootR", null) };
            controller.states = new[] { ("Attack", 1, "Attacking"), ("Blocking", 1, "Blocking") };
            controller.heldStates = new[] { ("Locomotion", new[] { "ForwardSpeed", "RightSpeed" }, new[] { "Dead", "Stunned" }) };
            var anim = new GameObject("Model").AddComponent<Animator>();
            anim.transform.SetParent(go.transform, false);
            anim.runtimeAnimatorController = controller;
            var animation = (S_AnimationController)anim.gameObject.AddComponent(type);
            Set(animation, "anim", anim);
            Wire(animation);
            return animation;
        }

        static AnimationCurve Line(float t0, float v0, float t1, float v1)
        {
            float slope = (v1 - v0) / (t1 - t0);
            return new AnimationCurve(new Keyframe(t0, v0) { outTangent = slope }, new Keyframe(t1, v1) { inTangent = slope });
        }

        static SO_BehaviorTree Tree(params S_BehaviorNode[] nodes)
        {
            var t = ScriptableObject.CreateInstance<SO_BehaviorTree>();
            t.Nodes = nodes;
            return t;
        }

        static S_BehaviorAction Action(AIActionType type, params float[] values) => new S_BehaviorAction(type) { Values = values };
    }
}
