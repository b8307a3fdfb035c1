// Scene 1's other enemies: each kind placed in a preset of its own along the road west of the start, with its class, skills, prefabs and places.
using System.Collections.Generic;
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
            Attacks(champion, Attack("Cleave", 10, 2, 0), Attack("Cleave", 10, 2, 0), Attack("Slam", 15, 3, 3, SwingType.AreaHit),
                Attack("Shards", 5, 6, 1, SwingType.None, MissileType.Boulder), Attack("ColossalStrike", 20, 3, 3, SwingType.AreaHit));
            var enrage = Skill<SO_SkillConfig_BuffOnDemand>(SkillType.ChampionEnrage, SkillGroup.None);
            enrage.Buff = BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.ChampionEnrage, StatusEffect.None, BuffBehaviour.RefreshDuration, 600,
                0, new S_Stat(StatType.IncreasedPhysicalDamage) { Amount = 50 });
            enrage.Cooldown = 10;
            champion.Config.AvailableSkills = new SO_SkillConfig[] { enrage };
            Jumper(champion);
            Clips(champion, ("CastSpell", 0.5f, "Cast"), ("CastSpell", 1, "CastEnd"));
            var meteor = StandInEngine.NewPrefab("MeteorSlower").AddComponent<S_VFX_Meteor>();
            Set(meteor, "type", VFXEffect.MeteorSlower);
            Set(meteor, "_impactDelay", 1.5f);
            Set(meteor, "lifetime", 2f);    // outlives its impact
            Wire(meteor);
            effects.Add(meteor.gameObject);
            var boulder = StandInEngine.NewPrefab("MeteorBoulder").AddComponent<S_DestructibleRock>();
            Wire(boulder);
            Set(champion, "_meteorBoulderPrefab", boulder.gameObject);
            Brain(champion,
                new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.HPAboveThreshold, false, 0.5f), Is(AIDecoratorType.HasBuffOfType, false, (float)BuffType.ChampionEnrage),
                    Is(AIDecoratorType.SkillCooldownReady, true, 0) }, Actions = new[] { Action(AIActionType.UseSkillInstant, 0) } },
                new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.DistanceToEnemyLessThan, false, 6), Is(AIDecoratorType.IndexedAttackReady, true, 3),
                    Is(AIDecoratorType.RandomValueLessThan, true, 0.8f) }, Actions = new[] { Action(AIActionType.JumpAttack, 1.5f, 3) } },
                new S_BehaviorNode { Decorators = new[] { Is(AIDecoratorType.InAttackRange, true, 1), Is(AIDecoratorType.IndexedAttackReady, true, 1) },
                    Actions = new[] { Action(AIActionType.IndexedAttack, 1) } });
            spawnable.Add(champion.gameObject);
            placed.Add(champion);

            Set(vfx, "VFXPrefabs", effects.ToArray());
            Set(WorldManagerPrefab, "EnemyPrefabs", spawnable.ToArray());
            Presets(placed);
        }

        /// <summary>Turns the enemy the shared builder made into its own class, its fields kept.</summary>
        static T As<T>(S_Character_EnemyBase made) where T : S_Character_EnemyBase
        {
            var enemy = made.gameObject.AddComponent<T>();
            for (var t = typeof(S_Character_EnemyBase); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    f.SetValue(enemy, f.GetValue(made));
            Object.DestroyImmediate(made);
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
        /// area hit and end events follow the landing.</summary>
        static void Jumper(S_Character_EnemyBase enemy)
        {
            var jump = ScriptableObject.CreateInstance<SO_EventBasedJump>();
            jump.JumpCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
            jump.JumpTime = 0.6f;
            Set(enemy, "jumpingConfig", jump);
            Clips(enemy, ("Jump", 0.1f, "AttackWindup"), ("Jump", 0.8f, "AreaHit"), ("Jump", 1, "AttackDone"));
        }

        /// <summary>Clips of the enemy's own controller beside the builder's: the trigger that starts each and the event it sends.</summary>
        static void Clips(S_Character_EnemyBase enemy, params (string, float, string)[] clips)
        {
            var controller = enemy.AnimationController.GetComponent<Animator>().runtimeAnimatorController;
            controller.clipEvents = [.. controller.clipEvents, .. clips];
        }

        static S_BehaviorDecorator Is(AIDecoratorType type, bool ticked, params float[] values) => new S_BehaviorDecorator(type) { Ticked = ticked, Values = values };

        /// <summary>The combat tree: in combat, the kind's own nodes in order, else the builder's walk to the hero.</summary>
        static void Brain(S_Character_EnemyBase enemy, params S_BehaviorNode[] nodes)
        {
            var all = new List<S_BehaviorNode> { new S_BehaviorNode { Decorators = new[] { new S_BehaviorDecorator(AIDecoratorType.InCombat) } } };
            all.AddRange(nodes);
            all.Add(new S_BehaviorNode { Actions = new[] { Action(AIActionType.MoveToEnemy, 1.5f) } });
            var children = new int[all.Count - 1];
            for (int i = 0; i < children.Length; i++) children[i] = i + 1;
            all[0].ChildNodes = children;
            Set(enemy.GetComponent<S_EnemyController>(), "combatBT", Tree(all.ToArray()));
        }

        /// <summary>One preset region, a group per enemy 40 m apart going west from the start, each enemy placed in its preset.</summary>
        static void Presets(List<S_Character_EnemyBase> enemies)
        {
            var region = Root("EnemyPresetRegion_West");
            var groups = new S_EnemyPresetGroup[enemies.Count];
            for (int i = 0; i < enemies.Count; i++)
            {
                groups[i] = new GameObject("PresetGroup_" + enemies[i].name).AddComponent<S_EnemyPresetGroup>();
                groups[i].transform.SetParent(region.transform, false);
                var preset = new GameObject("Preset_" + enemies[i].name).AddComponent<S_EnemyPreset>();
                preset.transform.SetParent(groups[i].transform, false);
                preset.transform.position = new Vector3(-40 * (i + 1), 0, 0);
                preset.Name = preset.name;
                preset.gameObject.SetActive(false);
                Object.Instantiate(enemies[i].gameObject, preset.transform).GetComponent<S_Character_EnemyBase>().CharacterID = preset.name;
                Set(groups[i], "_enemyPresets", new[] { preset });
                Set(groups[i], "_activationRadius", 20f);
                Set(groups[i], "_deactivationRadius", 30f);
            }
            Set(region.AddComponent<S_EnemyPresetRegion>(), "_enemyPresetGroups", groups);
        }
    }
}
