/*
 * Turns this enemy into a spawner: entering combat starts a self-restarting coroutine that, after
 * a 3 to 6 second wait, places a rat at the spawn point nearest the target while fewer than four
 * tracked rats live. Dead rats drop out of the list, each spawn damages the nest itself, and
 * leaving combat or dying stops the loop.
 */
using FMODUnity;
using CyroRia.Combat;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CyroRia.Characters
{

	public class S_Character_Enemy_RatsNest : S_Character_EnemyBase
	{
		[SerializeField]
		private GameObject _ratsPrefab;
		[SerializeField]
		private Transform[] _ratsSpawnLocations;

		private List<S_Character_EnemyBase> _activeRats;
		private Coroutine _spawnC;


		public override void Init()
		{
			base.Init();

			_activeRats = new List<S_Character_EnemyBase>(3);

			OnCombatEnter.AddListener(() =>
			{
				if (!Alive) return;

				// The null check keeps repeated combat-enter events from running two spawn loops
				// at once.
				if (_spawnC == null)
					_spawnC = StartCoroutine(RatSpawnIE());
			});

			OnCombatLeave.AddListener(() =>
			{
				if (_spawnC != null)
					StopCoroutine(_spawnC);
				_spawnC = null;
			});

			OnDeath.AddListener(() =>
			{
				if (_spawnC != null)
					StopCoroutine(_spawnC);
			});
		}


		private IEnumerator RatSpawnIE()
		{
			yield return new WaitForSeconds(Random.Range(3f, 6f));

			if (!Alive) yield break;

			//Find closest spawn pos to player
			Transform spawnPos = _ratsSpawnLocations.GetRandomItem();
			// Starts from a random point so a missing target still yields a spawn; with a target,
			// the loop keeps only strictly closer points, so on equal distances the point found
			// first stays.
			if (facingTarget != null)
			{
				float dist = Vector3.Distance(spawnPos.position, facingTarget.position);
				for (int i = 0; i < _ratsSpawnLocations.Length; ++i)
				{
					float d = Vector3.Distance(_ratsSpawnLocations[i].position, facingTarget.position);
					if (d < dist)
					{
						spawnPos = _ratsSpawnLocations[i];
						dist = d;
					}
				}
			}

			if (_activeRats.Count < 4)
				SpawnRatAt(spawnPos);

			// Storing the new handle lets the combat-leave handler stop whichever loop iteration
			// is currently running.
			_spawnC = StartCoroutine(RatSpawnIE());
		}
		private void SpawnRatAt(Transform referenceTransform)
		{
			GameObject newRatGO = Instantiate(_ratsPrefab, referenceTransform.position, referenceTransform.rotation);
			S_Character_EnemyBase newRat = newRatGO.GetComponent<S_Character_EnemyBase>();
			newRat.Init();
			newRat.SetCanLoseInterest(false);
			newRat.SetSpawnedFromOthers(true);
			newRat.Stats.OnDeath.AddListener((e) =>
			{
				RatDied(newRat);
			});
			newRat.RegisterEnemy(S_Player_Character.instance);

			_activeRats.Add(newRat);

			//Stun to signal spawning
			Stats.TakeDamage(new S_Damage(this, new Stats.S_DamageRange(DamageType.Physical, 50), 0, Vector3.zero, false, DamageFlag.Reflected, SkillType.None), out bool dummy, out bool dummy1, out bool dummy2, null);
		}
		private void RatDied(S_Character_EnemyBase rat)
		{
			_activeRats.Remove(rat);
		}
	}
}
