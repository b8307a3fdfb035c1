/*
 * A boss that summons rats in two ways. Each AreaHit attack swing spawns one rat at a random spawn
 * location, or at the boss if no locations are set. After combat starts, a loop spawns one more
 * rat every 5 to 7 seconds while the boss lives. Spawned rats are kept in _activeRats and removed
 * when they die. While casting, the boss faces the direction given by its Erupt skill.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CyroRia.Controllers;
using CyroRia.Enviroment;
using CyroRia.Skills;
using CyroRia.Combat;

namespace CyroRia.Characters
{
    public class S_Character_Boss_RatKing : S_Character_EnemyBase
    {
        [SerializeField] private S_SewegeDrain[] _drains;
        [SerializeField] private GameObject _ratsPrefab;
        [SerializeField] private Transform[] _ratsSpawnLocations;
        public S_SewegeDrain[] Drains { get { return _drains; } }

        private List<S_Character_EnemyBase> _activeRats;
        private bool _passiveRatSpawnRunning;

        public override void Init()
        {
            base.Init();

            // 3 is only the starting capacity; the list grows as more rats spawn.
            _activeRats = new List<S_Character_EnemyBase>(3);

            animationController.OnAttackAnim.AddListener((SwingType swingType) => 
            {
                if (swingType != SwingType.AreaHit) return;

                if (_ratsSpawnLocations != null && _ratsSpawnLocations.Length > 0)
                {
                    // Picks from a copy so the serialized array is never changed. Since only one
                    // item is taken, this amounts to one random location.
                    List<Transform> ratsSpawnLocationsCopy = new List<Transform>(_ratsSpawnLocations);
                    SpawnRatAt(ratsSpawnLocationsCopy.GetRandomItemAndRemove());
                }
                else
                {
                    SpawnRatAt(transform);
                }
            });

            OnCombatEnter.AddListener(() =>
            {
                if (!Alive || _passiveRatSpawnRunning) return;
                    // Only one loop runs at a time, so entering combat again does not start
                    // another one.
                    _passiveRatSpawnRunning = true;
                    StartCoroutine(PassiveRatSpawnIE());
            });
        }

        private IEnumerator PassiveRatSpawnIE()
        {
            // Each tick starts a fresh copy of the coroutine, so the loop runs as a chain of
            // coroutines.
            yield return new WaitForSeconds(Random.Range(5f, 7f));
            if (Alive)
            {
                SpawnRatAt(_ratsSpawnLocations.GetRandomItem());
                StartCoroutine(PassiveRatSpawnIE());
            }
            else
            {
                // Resetting the flag after the boss dies lets a later combat entry start the loop
                // again.
                _passiveRatSpawnRunning = false;
            }
        }

        protected override Vector3 RotateTowardsFacingTarget()
        {
            if (IsCasting)
            {
                // Assumes the first active skill is the RatKingErupt cast and faces along its
                // FaceDirection.
                RotateTowards(((S_Skill_RatKingErupt)skillsController.ActiveSkills[0]).FaceDirection);
                return lookDirection;
            }

            return base.RotateTowardsFacingTarget();
        }

        private void SpawnRatAt(Transform referenceTransform)
        {
            GameObject rat = Instantiate(_ratsPrefab, referenceTransform.position, referenceTransform.rotation);

            S_Character_EnemyBase newRat = rat.GetComponent<S_Character_EnemyBase>();

            newRat.Init();
            newRat.SetCanLoseInterest(false);
            newRat.SetSpawnedFromOthers(true);

            // The closure captures this rat, so its own entry is removed from the list when it
            // dies.
            newRat.Stats.OnDeath.AddListener((EnemyDeathData e) => { RatDied(newRat); });

            newRat.RegisterEnemy(S_Player_Character.instance);
            _activeRats.Add(newRat);
        }

        private void RatDied(S_Character_EnemyBase rat)
        {
            _activeRats.Remove(rat);
        }
    }
}
