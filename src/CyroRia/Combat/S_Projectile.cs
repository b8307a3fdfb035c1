/*
 * Pooled, arcing projectile that the combat manager reuses. Init parks it inactive and available.
 * Launch places it, turns on its visuals and starts the flight. Update interpolates from start to
 * end over ProjectileLifetime, adds JumpHeight times MissileCurve for the arc, and re-aims each
 * frame at a seek target if one is set. When the lifetime runs out it snaps to the end and Disable
 * detaches the visuals, plays the hit effects and raises OnLanded. After LifetimeAfterHit a
 * coroutine calls OnEnded, which reparents the visuals, deactivates the object and hands it back
 * through Dispose.
 */
using System.Collections;
using CyroRia.Characters;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.VFX;

namespace CyroRia.Combat
{
	public class S_Projectile : MonoBehaviour, IMissile
	{
		// Serialized
		[SerializeField]
		protected float JumpHeight = 5f;

		[SerializeField]
		protected float ProjectileLifetime = 2f;

		[SerializeField]
		protected float LifetimeAfterHit = 2f;

		[SerializeField]
		protected MissileType MissileType;

		[SerializeField]
		protected ParticleSystem StartEffect;

		[SerializeField]
		protected ParticleSystem HitEffect;

		[SerializeField]
		protected ParticleSystem MissileSystem;

		[SerializeField]
		protected ParticleSystem VisualsSystem;

		[SerializeField]
		protected VisualEffect ImpactIndicatorSystem;

		[SerializeField]
		protected GameObject Visuals;

		[SerializeField]
		protected GameObject VisualsToHideOnImpact;

		[SerializeField]
		protected AnimationCurve MissileCurve;

		// Fields
		protected Vector3 startPosition;
		protected Vector3 endPosition;

		protected bool available;

		protected float currentLifetime;
		protected Transform seekTarget;

		protected bool flying;


		/// <summary>
		/// Local offset of Visuals, captured in Init and restored on every Enable, because the
		/// visuals are unparented at impact.
		/// </summary>
		Vector3 visualsOffset; // prefab specific
		/// <summary>
		/// Captured only while unset, so a later Init call after the visuals were detached does not
		/// overwrite the original parent with null.
		/// </summary>
		Transform visualsParent;

		// Events
		public UnityEvent<Vector3> OnLanded;
		public UnityEvent OnLaunch;
		public UnityEvent OnHit;

		public void Init()
		{
			if (MissileSystem != null)
			{
				MissileSystem.Clear();
			}
			if (Visuals != null)
			{
				if (visualsParent == null)
				{
					visualsParent = Visuals.transform.parent;
				}

				Visuals.SetActive(false);
				visualsOffset = Visuals.transform.localPosition;
			}

			gameObject.SetActive(false);

			available = true;

			// Launch also removes every OnLanded listener, so callers must subscribe after
			// launching.
			OnLanded = new UnityEvent<Vector3>();
		}

		private void Enable()
		{
			gameObject.SetActive(true);

			if (Visuals != null)
			{
				Visuals.transform.localPosition = visualsOffset;
				Visuals.transform.localRotation = Quaternion.identity;
				Visuals.SetActive(true);
			}

			if (VisualsToHideOnImpact != null)
			{
				VisualsToHideOnImpact.SetActive(true);
			}

			if (VisualsSystem != null)
			{
				VisualsSystem.Play();
			}

			if (MissileSystem != null)
			{
				MissileSystem.Play();
			}

			if (StartEffect != null)
			{
				StartEffect.Play();
			}

			available = false;
		}

		/// <summary>
		/// Stationary enable, for now for vfx only
		/// </summary>
		public void EnableAtLocation(Vector3 origin, Vector3 forwardDirection, Transform parent, Collider ignore)
		{
			// The parent is assigned before the position, and the position is set in world space,
			// so the effect sits at the origin whatever the parent is. flying is not set here, so
			// Update does not move it.
			transform.parent = parent;
			transform.forward = forwardDirection;
			transform.position = origin;

			currentLifetime = 0f;
			startPosition = origin;

			Enable();
		}

		public void OverrideLifetime(float newLifetime)
		{
			ProjectileLifetime = newLifetime;
		}

		//
		// Summary:
		//     Launches this missile at target
		//
		// Parameters:
		//   origin:
		//     The world origin of the missile.
		//
		//   seekTarget:
		//     The target the missile follows until it lands.
		//
		//   ignore:
		//     The collider of the missile's character, to avoid hitting it.
		public void Launch(Vector3 origin, S_Character seekTarget, Collider ignore, int projectileChain, float range = 0f)
		{
			Launch(origin, seekTarget.transform.position, ignore, projectileChain);

			// Assigned after the inner Launch because that overload resets seekTarget to null.
			this.seekTarget = seekTarget.transform;
		}

		//
		// Summary:
		//     Launches this missile on a location.
		//
		// Parameters:
		//   origin:
		//     The world origin of the missile.
		//
		//   targetPosition:
		//     The world location the missile lands on.
		//
		//   ignore:
		//     The collider of the missile's character, to avoid hitting it.
		//
		// Remarks:
		//     There is no need to check whether the location is occupied, since the missile
		//     will unconditionally hit the location.
		public void Launch(Vector3 origin, Vector3 targetPosition, Collider ignore, int projectileChain, float range = 0f)
		{
			seekTarget = null;
			transform.parent = null;
			transform.position = origin;
			startPosition = origin;
			endPosition = targetPosition;

			Enable();

			transform.forward = (targetPosition - origin).normalized;

			currentLifetime = 0f;

			OnLanded.RemoveAllListeners();

			flying = true;

			OnLaunch.Invoke();
		}

		public void ShowIndicatorRadius(float impactRadius, bool allied)
		{
			if (ImpactIndicatorSystem != null)
			{
				// Unparented so the indicator stays on the landing point while the projectile
				// moves.
				ImpactIndicatorSystem.transform.SetParent(null);

				ImpactIndicatorSystem.transform.position = endPosition;
				ImpactIndicatorSystem.transform.rotation = Quaternion.identity;

				SetImpactRadius(impactRadius, allied);

				ImpactIndicatorSystem.gameObject.SetActive(true);
				ImpactIndicatorSystem.Play();
			}
		}

		protected void SetImpactRadius(float newRadius, bool allied)
		{
			if (ImpactIndicatorSystem != null)
			{
				// The radius and the allied flag are passed to the effect as the "AOE" and
				// "Allied" properties.
				ImpactIndicatorSystem.SetFloat("AOE", newRadius);
				ImpactIndicatorSystem.SetBool("Allied", allied);
			}
		}

		/// <summary>
		/// Separate detach ensures we are able to transform position before we put the object back to pool.
		/// </summary>
		public void Disable(bool landed)
		{
			transform.SetParent(null);

			if (VisualsToHideOnImpact != null)
			{
				VisualsToHideOnImpact.SetActive(false);
			}

			if (ImpactIndicatorSystem != null)
			{
				// The indicator is snapped back under the projectile and hidden, ready for the
				// next launch.
				ImpactIndicatorSystem.transform.SetParentAndSnap(transform);
				ImpactIndicatorSystem.gameObject.SetActive(false);
				ImpactIndicatorSystem.Play();
			}

			DetachVisuals();

			HitVFX();

			StartCoroutine(DelayedTurnOff());

			flying = false;
			// OnLanded fires only for a real landing and reports the position where the projectile
			// stopped.
			if (transform != null & landed)
			{
				OnLanded.Invoke(transform.position);
			}
		}

		protected void Update()
		{
			if (flying)
			{
				if (seekTarget != null)
				{
					// Following the target moves the end point every frame, so the arc bends
					// toward a moving target.
					endPosition = seekTarget.position;
				}

				currentLifetime += Time.deltaTime;

				if (currentLifetime >= ProjectileLifetime)
				{
					transform.position = endPosition;
					Disable(true);
				}
				else
				{
					Vector3 previousPosition = transform.position;

					// Example: with a lifetime of 2, at 1 second percent is 0.5, giving the
					// midpoint raised by JumpHeight times the curve value at 0.5.
					float percent = currentLifetime / ProjectileLifetime;
					float heightOffSet = JumpHeight * (MissileCurve.Evaluate(percent));

					Vector3 position = Vector3.Lerp(startPosition, endPosition, percent);
					position.y += heightOffSet;

					transform.position = position;

					transform.forward = (previousPosition - position).normalized;
				}
			}
		}

		protected void DetachVisuals()
		{
			if (Visuals != null) {
				Visuals.transform.SetParent(null);
			}

			if (MissileSystem != null)
			{
				MissileSystem.Stop();
			}

			if (VisualsSystem != null)
			{
				VisualsSystem.Stop();
			}
		}

		protected void HitVFX()
		{
			if (HitEffect != null)
			{
				HitEffect.Play();
				OnHit.Invoke();
			}
		}

		private IEnumerator DelayedTurnOff()
		{
			// The delay gives the hit effects time to play before the object is deactivated.
			yield return new WaitForSeconds(LifetimeAfterHit);

			OnEnded();
		}

		public void OnEnded()
		{
			if (Visuals != null)
			{
				Visuals.transform.SetParent(visualsParent);
			}
			gameObject.SetActive(false);

			Dispose();
		}

		public void Dispose()
		{
			// Marks the projectile reusable and returns it to the combat manager's pool.
			available = true;
			S_CombatManager.DisposeMissile(this);
		}

		public void SetDamage(S_Damage damage)
		{
		}

		public MissileType Type { get => MissileType; }
		public bool Available { get => available; }
		public Transform Transform { get => transform; }
	}
}
