/*
 * A boss that, while in combat and holding the ChampionEnrage buff, drops a meteor on the player's
 * position every 4 to 7 seconds. Each impact shakes the camera, deals area damage with the attack
 * at index 5 and, if the boss still lives, leaves a destructible boulder. Breaking a boulder fires
 * three projectiles outward with the attack at index 4. Boulders are kept in _activeBoulders: the
 * boss shatters a "Trap"-tagged rock it collides with and drops it from the list, and on death it
 * hits every boulder still tracked.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.AI;
using CyroRia.Controllers;
using CyroRia.Enviroment;
using System.Collections.Generic;
using CyroRia.UI;
using System.Collections;
using CyroRia.Combat;
using CyroRia.VFX;
using CyroRia.Buffs;

namespace CyroRia.Characters
{
    public class S_Character_Boss_Champion : S_Character_EnemyBase
    {
        private Coroutine _meteorC;
        [SerializeField] private GameObject _meteorBoulderPrefab;
        private List<GameObject> _activeBoulders;
        public UnityEvent OnEnraged;
        private bool _spawnBoulders;
        public UnityEvent OnMeteorStrikeStart;
        public UnityEvent OnMeteorStrikeFall;

        public override void Init()
        {
            base.Init();

            // Clears whatever listeners the base class put on jump landing, so landing only starts
            // attack 3 without an animation.
            OnJumpLanded.RemoveAllListeners();
            OnJumpLanded.AddListener(() => statsController.StartAttackNoAnimation(3));

            if (OnEnraged == null)
            {
                OnEnraged = new UnityEvent();
            }

            // The death handler runs against the list as it stands at death time, so boulders
            // already shattered by a collision are skipped.
            OnDeath.AddListener(() =>
            {
                if (_activeBoulders != null)
                {
                    foreach (GameObject boulder in _activeBoulders)
                    {
                        if (boulder != null)
                        {
                            S_DestructibleRock decor = boulder.GetComponent<S_DestructibleRock>();
                            if (decor != null)
                            {
                                decor.OnHit(this, DamageType.Physical, SkillType.None);
                            }
                        }
                    }
                }
            });

            // The list is created after the death listener is added, but that listener reads the
            // field only when it fires, so it sees this list.
            _activeBoulders = new List<GameObject>();
            // Boulders always spawn for this boss; no shown code sets this flag to false.
            _spawnBoulders = true;
        }

        private void OnEnable()
        {
            // Stopping the old handle first keeps re-enabling the component from running two
            // meteor loops side by side.
            if (_meteorC != null) StopCoroutine(_meteorC);
            _meteorC = StartCoroutine(MeteorStrikeIE());
        }

        /// <summary>
        /// The loop repeats by starting a fresh copy of itself at the end and storing the new
        /// handle in _meteorC. A tick that fails the combat, flag or buff check still schedules the
        /// next one.
        /// </summary>
        private IEnumerator MeteorStrikeIE()
        {
            yield return new WaitForSeconds(Random.Range(4f, 7f));

            if (InCombat && _spawnBoulders && HasBuffOfType(BuffType.ChampionEnrage))
            {
                // The position is read once, so the meteor, damage and boulder all land where the
                // player stood when the strike began, even if the player has moved away.
                Vector3 playerPosition = S_Player_Character.instance.transform.position;

                S_VFX_Meteor meteor = S_VFXManager.PlayEffect(VFXEffect.MeteorSlower, playerPosition) as S_VFX_Meteor;
                meteor.SetAllied(false);

                OnMeteorStrikeStart.Invoke();

                meteor.OnImpact.AddListener(() =>
                {
                    S_CameraController.ShakeCameraAtLocation(playerPosition, 1f, 0.6f);

                    S_Attack colossalStrike = statsController.GetAttack(5);
                    colossalStrike.DealAreaDamageWithAttack(playerPosition, colossalStrike.GetSubattack(0));

                    OnMeteorStrikeFall.Invoke();

                    // Damage still applies if the boss died mid-fall, but no boulder is left
                    // behind.
                    if (!Alive) return;

                    GameObject boulder = Instantiate(_meteorBoulderPrefab, playerPosition, Quaternion.Euler(0, Random.Range(0f, 360f), 0));

                    S_DestructibleRock decor = boulder.GetComponent<S_DestructibleRock>();
                    decor.Init();
                    decor.OnDestroyed.AddListener(() =>
                    {
                        S_Attack bouldersAttack = statsController.GetAttack(4);

                        for (int i = 0; i < 3; i++)
                        {
                            Vector3 originPoint = decor.transform.position;
                            // Random.onUnitSphere scaled by Range, then flattened to the origin's
                            // height, so each projectile lands at most Range away horizontally.
                            // For example, with Range 6 a vector of (0.6, 0.8, 0) gives an offset
                            // of (3.6, 4.8, 0), whose y is then reset, leaving a 3.6-unit
                            // horizontal throw.
                            Vector3 destinationPoint = originPoint + Random.onUnitSphere * bouldersAttack.Range;
                            destinationPoint.y = originPoint.y;

                            // Snaps the target onto the NavMesh within 20 units; if nothing is
                            // found, the unsnapped point is kept.
                            if (NavMesh.SamplePosition(destinationPoint, out NavMeshHit destinationHit, 20f, NavMesh.AllAreas))
                            {
                                destinationPoint = destinationHit.position;
                            }

                            S_Projectile projectile = S_CombatManager.LaunchProjectile(bouldersAttack.MissileType, originPoint, destinationPoint, bouldersAttack.Area, false) as S_Projectile;
                            projectile.OverrideLifetime(1.5f);
                            projectile.OnLanded.AddListener((Vector3 point) => { bouldersAttack.ProjectileImpact(point, bouldersAttack.GetSubattack(0)); });
                        }
                    });

                    // decor.gameObject is the instantiated boulder, tracked so the death handler
                    // can shatter it.
                    _activeBoulders.Add(decor.gameObject);
                });
            }

            _meteorC = StartCoroutine(MeteorStrikeIE());
        }

        public override void OnCollisionEnter(Collision collision)
        {
            if (collision.transform.CompareTag("Trap"))
            {
                S_DestructibleRock decor = collision.gameObject.GetComponent<S_DestructibleRock>();
                if (decor != null)
                {
                    // The rock breaks on contact, and its own OnDestroyed then fires the
                    // three-projectile burst. The collision does not reach the base handler.
                    decor.OnHit(this, DamageType.Physical, SkillType.None);
                    _activeBoulders.Remove(decor.gameObject);
                    return;
                }
            }

            base.OnCollisionEnter(collision);
        }

        public override void AddBuff(S_BaseBuffInstance buff)
        {
            base.AddBuff(buff);

            // OnEnraged fires each time a ChampionEnrage buff is added, not only the first time.
            if (buff.BuffType == BuffType.ChampionEnrage)
            {
                OnEnraged.Invoke();
            }
        }
    }
}
