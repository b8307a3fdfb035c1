/*
 * A boss with two summon systems. As its HP ratio drops to 0.9, 0.7 and 0.4, it spawns one arcane
 * sphere per threshold, aimed at _sphereTargetLocations in that order. It also keeps a ghastly
 * inquisitor around: one appears at a fixed point on combat entry, and each time the alive count
 * falls to zero, another spawns 5 seconds later at a random point. On death the boss kills the
 * latest inquisitor and every sphere it made, and stops both coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CyroRia.Controllers;
using CyroRia.Skills;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;

namespace CyroRia.Characters
{
    public class S_Character_Boss_Headmaster : S_Character_EnemyBase
    {
        [SerializeField] private GameObject _arcaneSpherePrefab;
        [SerializeField] private GameObject _ghastlyInquisitorPrefab;
        [SerializeField] private Transform[] _sphereTargetLocations;
        [SerializeField] private Transform _firstInquisitorSpawnLocation;
        [SerializeField] private Transform[] _inquisitorsSpawnLocations;
        [SerializeField] private Transform[] _frostWaveOrigins;
        [SerializeField] private int _sphereAttackIndex;

        public Transform[] FrostWaveOrigins { get { return _frostWaveOrigins; } }

        /// <summary>
        /// Counts living inquisitors; _activeInquisitor only remembers the most recently spawned
        /// one.
        /// </summary>
        private int _inquisitorsAlive;
        private S_Character _activeInquisitor;
        private List<S_ArcaneSphere_Effect> _activeSpheres;
        private Coroutine _arcanasC;
        private Coroutine _inquisitorsC;

        public override void Init()
        {
            base.Init();

            // The sphere coroutine starts only once per run, since the handle is cleared only
            // after the third sphere; the first inquisitor spawns on combat entry when none is alive or pending.
            OnCombatEnter.AddListener(() =>
            {
                if (!Alive) return;

                if (_arcanasC == null && _sphereTargetLocations != null && _sphereTargetLocations.Length > 0)
                {
                    _arcanasC = StartCoroutine(DelayedSpawnIE());
                }

                if (_inquisitorsAlive == 0 && _inquisitorsC == null) SpawnFirstInquisitor();
            });

            OnDeath.AddListener(() =>
            {
                // Only the last spawned inquisitor is killed here.
                if (_activeInquisitor != null) _activeInquisitor.Stats.Die(SkillType.None, DamageType.Physical);

                if (_activeSpheres != null)
                {
                    for (int i = 0; i < _activeSpheres.Count; i++)
                    {
                        _activeSpheres[i].Kill();
                    }
                }

                if (_arcanasC != null) StopCoroutine(_arcanasC);
                if (_inquisitorsC != null) StopCoroutine(_inquisitorsC);
            });
        }

        private IEnumerator DelayedSpawnIE()
        {
            // Each wait is checked again until it passes. A single hit from 95% to 35% satisfies
            // all three waits, so all three spheres still spawn in turn instead of any being
            // skipped. Indices 0 to 2 are read, so three targets are expected.
            yield return new WaitUntil(() => Stats.HPRatio <= 0.9f);

            SpawnSphereMovingTowards(_sphereTargetLocations[0]);

            yield return new WaitUntil(() => Stats.HPRatio <= 0.7f);

            SpawnSphereMovingTowards(_sphereTargetLocations[1]);

            yield return new WaitUntil(() => Stats.HPRatio <= 0.4f);

            SpawnSphereMovingTowards(_sphereTargetLocations[2]);

            _arcanasC = null;
        }

        private void SpawnSphereMovingTowards(Transform targetTransform)
        {
            S_ArcaneSphere_Effect sphere = Instantiate(_arcaneSpherePrefab, transform.position, Quaternion.identity).GetComponent<S_ArcaneSphere_Effect>();

            DamageFlag flag = DamageFlag.Skill | DamageFlag.Projectile | DamageFlag.AreaOfEffect;
            // A base of 20 magic damage, scaled by the boss's stats using the skill, projectile
            // and area flags.
            S_DamageRange[] damageRanges = Stats.ScaleDamageWithStats(new S_DamageRange(DamageType.Magic, 20f), false, flag);
            S_Damage damage = new S_Damage(this, damageRanges, 0, transform.position, true, flag, SkillType.SwirlingArcana);
            sphere.Init(targetTransform.position, this, damage, 2f);

            if (_activeSpheres == null)
            {
                _activeSpheres = new List<S_ArcaneSphere_Effect>();
            }
            // Spheres are kept only so the death handler can kill them.
            _activeSpheres.Add(sphere);
        }

        private void SpawnGhastlyInquisitorAt(Transform referenceTransform)
        {
            S_Character_EnemyBase newInquisitor = Instantiate(_ghastlyInquisitorPrefab, referenceTransform.position, referenceTransform.rotation).GetComponent<S_Character_EnemyBase>();

            newInquisitor.Init();
            newInquisitor.SetCanLoseInterest(false);
            newInquisitor.SetSpawnedFromOthers(true);

            // The death listener drives the respawn cycle through InquisitorDied.
            newInquisitor.Stats.OnDeath.AddListener((EnemyDeathData e) => { InquisitorDied(); });

            // Registers the player as the new inquisitor's enemy so it engages straight away.
            newInquisitor.RegisterEnemy(S_Player_Character.instance);

            _activeInquisitor = newInquisitor;
            // Increments after setup, so the count matches the inquisitors whose death listener is
            // wired.
            _inquisitorsAlive++;
        }


        public void SpawnFirstInquisitor()
        {
            SpawnGhastlyInquisitorAt(_firstInquisitorSpawnLocation);
        }

        private void InquisitorDied()
        {
            _inquisitorsAlive--;

            // Respawning only starts when the last inquisitor dies. The stored handle stops
            // OnCombatEnter from spawning another one while the 5-second delay is pending.
            if (_inquisitorsAlive == 0)
            {
                _inquisitorsC = StartCoroutine(DelayedRespawnInquisitor());
            }
        }

        private IEnumerator DelayedRespawnInquisitor()
        {
            yield return new WaitForSeconds(5f);

            SpawnGhastlyInquisitorAt(_inquisitorsSpawnLocations.GetRandomItem());

            // Cleared only after the spawn, so the combat-entry check sees neither a zero count
            // nor a free handle until the new inquisitor exists.
            _inquisitorsC = null;
        }
    }
}
