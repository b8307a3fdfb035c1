/*
 * Picks and holds the player character's focus target, automatically from perception overlaps or
 * by hand from the cursor, a nearest-enemy toggle or a gamepad stick direction. Init hooks the
 * player's inventory, revive and input-device events, and weapon changes resize the perception
 * sphere. PickNewFocusTarget keeps the current focus while it stays inside interest range, and
 * otherwise takes the nearest visible enemy in line of sight and in the view cone. Every manual
 * pick and clear goes through ManuallyFocusTarget and ClearFocusTarget, which keep
 * _manuallySelectedTarget in step. A manual pick is only recorded on gamepad, and switching to
 * keyboard clears the focus.
 */
using CyroRia.Characters;
using CyroRia.Controllers;
using CyroRia.Inventory;
using CyroRia.PlayerInput;
using UnityEngine;
using UnityEngine.InputSystem;

namespace CyroRia.Combat
{
	public class S_PerceptionController_Player : S_PerceptionController
	{
		/// <summary>
		/// Latch for stick selection. It is set when the stick passes the activate threshold and is
		/// cleared only when the stick drops below the lower clear threshold, so one flick selects
		/// exactly once.
		/// </summary>
		private bool _targetSelectThresholdPassed;

		/// <summary>
		/// Hysteresis example: a magnitude of 0.6 selects and latches, easing back to 0.4 does
		/// nothing, and only going below 0.35 re-arms the latch.
		/// </summary>
		private const float TARGET_SELECT_ACTIVATE_THRESHOLD = .5f;
		private const float TARGET_SELECT_CLEAR_THRESHOLD = .35f;

		/// <summary>
		/// Set only by ManuallyFocusTarget while a gamepad is active. It is dropped on
		/// ClearFocusTarget and whenever the owner is in combat.
		/// </summary>
		private S_Character _manuallySelectedTarget;

		public override void Init(S_Character owner, float range, float angle, float loseInterestRange, bool canLoseInterest)
		{
			base.Init(owner, range, angle, loseInterestRange, canLoseInterest);

			// The subscriptions below cast owner to S_Player_Character, so they only run for a
			// player owner.
			if (owner.IsPlayer)
			{
				S_Player_Character playerCharacter = (S_Player_Character)owner;
				playerCharacter.Inventory.OnInventoryChanged.AddListener(UpdateRangeBasedOnWeapon);
				// Called once here so the range matches a weapon that is already equipped at init.
				UpdateRangeBasedOnWeapon();
				playerCharacter.OnRevive.AddListener(EnablePerception);

				S_InputManager.OnDeviceChanged.AddListener(DeviceChanged);
			}
		}

		/// <summary>
		/// Only a switch to keyboard drops the focus and the manual pick. Other devices keep them.
		/// </summary>
		void DeviceChanged(Device newDevice)
		{
			if (newDevice == Device.Keyboard)
			{
				ClearFocusTarget();
			}
		}

		public override bool PickNewFocusTarget()
		{
			if (owner.InCombat)
			{
				// In combat the manual pick is discarded, so the focus falls back to the normal
				// interest range and the overlap scan may replace it.
				_manuallySelectedTarget = null;
			}

			float shortestSqrDistance = float.PositiveInfinity;

			if (enemyInFocus != null && enemyInFocus.Alive && !enemyInFocus.Stats.IsGhost)
			{
				float interestRange = this.interestRange;

				if (enemyInFocus == _manuallySelectedTarget)
				{
					// Example: with an interest range of 10, a manual pick is kept up to 20 units,
					// compared as a squared distance of 400.
					interestRange *= 2;
				}

				float localSqrDistance = (enemyInFocus.transform.position - owner.transform.position).sqrMagnitude;

				// With canLoseInterest false, the current focus is kept at any distance.
				if (canLoseInterest && localSqrDistance > interestRange * interestRange)
				{
					ClearFocusTarget();
				}
				else
				{
					// Seeding the shortest distance with the current focus means an overlap enemy
					// replaces it only if it is strictly closer.
					shortestSqrDistance = localSqrDistance;
					distanceToEnemy = Mathf.Sqrt(localSqrDistance);
				}
			}
			else
			{
				enemyInFocus = null;
			}

			S_Character closestEnemy = null;

			// Keeps a manual pick without scanning the overlaps. With no manual pick the overlaps
			// are scanned as usual.
			if (_manuallySelectedTarget != null && _manuallySelectedTarget == enemyInFocus)
			{
				return true;
			}

			int overlapsCount = overlappedCharacters.Count;

			if (overlapsCount > 0)
			{
				// Dead characters are removed in place. Decrementing i and the count makes the
				// element that shifted into slot i get checked next.
				for (int i = 0; i < overlapsCount; i++)
				{
					S_Character character = overlappedCharacters[i];

					if (!character.Alive)
					{
						overlappedCharacters.RemoveAt(i);
						i--;
						overlapsCount--;
					}
					else if (!character.Stats.IsGhost
						&& character.IsVisible
						&& CharacterInLineOfSight(character)
						&& character != enemyInFocus
						&& owner.IsEnemyOf(character))
					{
						float localSqrDistance = (character.transform.position - owner.transform.position).sqrMagnitude;

						if (localSqrDistance < shortestSqrDistance && TargetInViewCone(character.transform))
						{
							closestEnemy = character;
							shortestSqrDistance = localSqrDistance;
						}
					}
				}
			}

			// Outcomes: a strictly closer enemy becomes the focus, otherwise a surviving focus is
			// kept, otherwise the distance resets to infinity and the method returns false.
			if (closestEnemy != null)
			{
				enemyInFocus = closestEnemy;
				distanceToEnemy = Mathf.Sqrt(shortestSqrDistance);
				return true;
			}
			else if (enemyInFocus != null)
			{
				return true;
			}
			else
			{
				distanceToEnemy = float.PositiveInfinity;
				enemyInFocus = null;
				return false;
			}
		}

		/// <summary>
		/// Compares squared distances to avoid a square root. The test is strict, so a character
		/// exactly at range counts as out of range.
		/// </summary>
		public bool CharacterInRange(S_Character character, float range)
		{
			return (character.transform.position - owner.transform.position).sqrMagnitude < range * range;
		}

		public bool CharacterInInterestRange(S_Character character)
		{
			return CharacterInRange(character, interestRange);
		}

		public S_Character FindEnemyCloseToCursor(float captureRange, float releaseRange)
		{
			// Distances are measured in viewport space between the mouse and each enemy's collider
			// centre, with z zeroed so only screen position counts.
			Vector3 captureCoord = S_CameraController.ActiveCamera.ScreenToViewportPoint(Input.mousePosition); ;
			S_Character[] enemies = S_CombatManager.GetEnemiesOfCharacterInRange(owner, owner.transform.position, 30f);

			// There are enemies near the player
			if (enemies.Length != 0)
			{
				S_Character closestEnemy = null;
				float shortestCoordDistance = float.PositiveInfinity;

				for (int i = 0; i < enemies.Length; i++)
				{
					S_Character enemy = enemies[i];

					if (enemy == null || enemy.Stats == null || enemy.Stats.IsGhost || !enemy.Alive)
					{
						continue;
					}

					Vector3 enemyCoord = S_CameraController.ActiveCamera.WorldToViewportPoint(enemy.ColliderCenter);
					enemyCoord.z = 0f;

					float coordDistance = (enemyCoord - captureCoord).magnitude;

					// The current focus is tested against releaseRange and others against
					// captureRange, so the two ranges can make a held target harder to lose than
					// to gain.
					float closeThreshold = enemy == enemyInFocus ?
						releaseRange :
						captureRange;

					if (coordDistance > closeThreshold)
					{
						continue;
					}

					// Skips enemies more than 10 units below the player. Enemies above the player
					// are not filtered by this check.
					if (owner.transform.position.y - enemy.transform.position.y > 10f)
					{
						continue;
					}

					// Example of the weighting: a raw distance of 0.09 for a focused, in-combat
					// enemy becomes 0.015 and beats an idle enemy at 0.02.
					if (enemy.InCombat)
					{
						coordDistance /= 3f;
					}

					if (enemyInFocus == enemy)
					{
						coordDistance /= 2f;
					}

					if (coordDistance < shortestCoordDistance)
					{
						shortestCoordDistance = coordDistance;
						closestEnemy = enemy;
					}
				}
				// When every enemy was filtered out, closestEnemy is still null here and null is
				// what gets passed on.
				ManuallyFocusTarget(closestEnemy);

				return closestEnemy;
			}
			else
			{
				ClearFocusTarget();

				return null;
			}
		}

		/// <summary>
		/// Gets nearest enemy to the player, enemies in combat and the focused enemy are prioritized.
		/// This is not based on the sphere overlaps, since those are only updated when local hero character moves.
		/// Manually focuses the target.
		/// </summary>
		public S_Character FindNearestEnemy(bool lineOfSightRelevant)
		{
			// Queries the combat manager directly, so enemies are found even when the perception
			// overlaps are stale.
			Vector3 playerPosition = owner.transform.position;

			var enemies = S_CombatManager.GetEnemiesOfCharacterInRange(owner, playerPosition, 17f);

			// There are enemies near the player
			if (enemies.Length != 0)
			{
				S_Character closestEnemy = null;
				float shortestSqrDistance = float.PositiveInfinity;

				for (int i = 0; i < enemies.Length; i++)
				{
					S_Character enemy = enemies[i];

					if (enemy.Stats.IsGhost || !enemy.Alive)
					{
						continue;
					}

					// When line of sight matters, enemies with AngleToTarget above 40 or outside
					// line of sight are skipped.
					if (lineOfSightRelevant && (AngleToTarget(enemy.transform) > 40f || !CharacterInLineOfSight(enemy)))
					{
						continue;
					}

					Vector3 difference = enemy.transform.position - playerPosition;
					// Holds the plain distance, not a squared one, so the 17 cutoff is in the same
					// units as the query radius. Example: an in-combat enemy at 12 weighs 4, while
					// a focused idle enemy at 9 weighs 4.5, so the in-combat one wins.
					float directSqrDistance = difference.magnitude;

					if (directSqrDistance > 17f)
					{
						continue;
					}

					if (enemy.InCombat)
					{
						directSqrDistance /= 3f;
					}

					if (enemyInFocus == enemy)
					{
						directSqrDistance /= 2f;
					}

					if (directSqrDistance < shortestSqrDistance)
					{
						shortestSqrDistance = directSqrDistance;
						closestEnemy = enemy;
					}
				}

				ManuallyFocusTarget(closestEnemy);

				return closestEnemy;
			}
			else
			{
				ClearFocusTarget();

				return null;
			}
		}

		public void DirectionalTargetSelect(InputAction.CallbackContext context)
		{
			// Bound to the stick input and only acts on gamepad. Any other device just resets the
			// latch.
			Vector2 direction = context.ReadValue<Vector2>();

			if (S_InputManager.CurrentDevice == Device.GamePad)
			{
				if (direction.magnitude > TARGET_SELECT_ACTIVATE_THRESHOLD && !_targetSelectThresholdPassed)
				{
					_targetSelectThresholdPassed = true;

					S_Character newFocus = FindEnemyInDirection(direction);

					// If we are selecting already focused enemy, do nothing.
					if (newFocus != owner.FacingCharacter)
					{ 
						if (newFocus != null)
						{
							ManuallyFocusTarget(newFocus);
						}
						else
						{
							// Pushing the stick toward no qualifying enemy clears the focus.
							ClearFocusTarget();
						}
					}
				}
				else if(_targetSelectThresholdPassed && direction.magnitude < TARGET_SELECT_CLEAR_THRESHOLD)
				{
					_targetSelectThresholdPassed = false;
				}
			}
			else
			{
				_targetSelectThresholdPassed = false;
			}
		}

		/// <summary>
		/// Finds an enemy in a direction around the player's character based on the camera forward vector;
		/// </summary>
		S_Character FindEnemyInDirection(Vector2 direction)
		{
			Vector3 camForward = S_CameraController.ActiveCamera.transform.forward;
			// The forward vector is flattened onto the horizontal plane so camera pitch does not
			// shrink the stick's up component. Stick input (1,0) maps to the camera's right
			// vector.
			camForward = Vector3.ProjectOnPlane(camForward, Vector3.up).normalized;
			Vector3 camRight = S_CameraController.ActiveCamera.transform.right;

			Vector3 directionVector = camForward * direction.y + camRight * direction.x;
			directionVector.Normalize();

			var enemies = S_CombatManager.GetEnemiesOfCharacterInRange(owner, owner.transform.position, 17f);

			// There are enemies near the player
			if (enemies.Length != 0)
			{
				Vector3 characterPosition = owner.transform.position;

				// Measures from the character currently faced, so the stick steps to a neighbour
				// of it. That character is skipped below.
				if (owner.FacingCharacter != null)
				{
					characterPosition = owner.FacingCharacter.transform.position;
				}

				S_Character closestEnemy = null;
				float closestFacingDistance = float.PositiveInfinity;

				foreach (S_Character enemy in enemies)
				{
					if (enemy.Stats.IsGhost || enemy == owner.FacingCharacter || !enemy.Alive)
					{
						continue;
					}

					Vector3 difference = enemy.transform.position - characterPosition;

					// Alignment is the cosine between the stick direction and the direction to the
					// enemy. It is squared and divided into the distance, so enemies off the
					// stick's axis are penalised. Example: one at 8 with alignment 0.5 weighs 32,
					// and one at 12 dead ahead weighs 12.
					float alignment = Vector3.Dot(difference.normalized, directionVector);

					if (alignment < DETECTION_DOT_THRESHOLD)
					{
						continue;
					}
					else
					{
						alignment *= alignment;
					}

					float newDistance = difference.magnitude;
					newDistance /= alignment;

					if (enemy.InCombat)
					{
						newDistance /= 3f;
					}

					if (newDistance < closestFacingDistance)
					{
						closestFacingDistance = newDistance;
						closestEnemy = enemy;
					}
				}

				return closestEnemy;
			}
			else
			{ 
				return null;
			}
		}

		public override void ManuallyFocusTarget(S_Character newTarget)
		{
			base.ManuallyFocusTarget(newTarget);

			// Mouse and keyboard picks are not recorded, so they never get the doubled interest
			// range or the scan bypass in PickNewFocusTarget.
			if (S_InputManager.CurrentDevice == Device.GamePad)
			{
				_manuallySelectedTarget = newTarget;
			}
		}

		public override void ClearFocusTarget()
		{
			base.ClearFocusTarget();
			_manuallySelectedTarget = null;

		}

		public void ToggleNearest(InputAction.CallbackContext context)
		{
			// Acts as a toggle: with a focus it clears it, and without one it manually focuses the
			// nearest enemy, ignoring the view angle and line of sight.
			if (enemyInFocus != null)
			{
				ClearFocusTarget();
			}
			else
			{
				FindNearestEnemy(false);
			}
		}

		void UpdateRangeBasedOnWeapon(bool addToSaveData = true)
		{
			S_InventoryItem weapon = ((S_Player_Character)owner).Inventory.CurrentlyEquipedWeapon;

			if (weapon == null)
			{
				range = originalRange;
			}
			else
			{
				// A ranged weapon widens the range to the attack range but never shrinks it below
				// originalRange. The sphere radius is set to match so overlaps follow the weapon.
				if (((WeaponType)weapon.TypeDescriptor).IsRanged())
				{
					range = Mathf.Max(owner.Stats.CurrentAttackRange, originalRange);
				}
				else
				{ 
					range = originalRange;
				}
			}

			perceptionSphere.radius = range;
		}
	}
}
