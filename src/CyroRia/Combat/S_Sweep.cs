/*
 * Base for timed sweep attacks. Init stores the owner, placement, duration and damage, resets the
 * lifetime, and creates fresh event objects so listeners from an earlier use are gone. Excluded
 * targets go straight into the already-hit list so they count as hit from the start. The object is
 * then activated.
 */
using System.Collections.Generic;
using CyroRia.Characters;
using CyroRia.Enviroment;
using UnityEngine;
using UnityEngine.Events;        

namespace CyroRia.Combat
{
	[System.Serializable]
	public class S_Sweep : MonoBehaviour
	{
		protected S_Character _owner;
		protected Vector3 _origin;
		protected Vector3 _forward;
		protected Transform _parent;
		protected float _duration;
		protected float _currentLifetime;

		[HideInInspector]
		public UnityEvent OnFinished;

		[HideInInspector]
		public UnityCharacterEvent OnCharacterHit;

		public UnityEvent<ITarget> OnTargetHit;

		protected List<ITarget> _alreadyHitTargets;
		protected S_Damage _damageOnHit;

		private S_Destructible[] hitDestructibles;

		public void Init(S_Character owner, Transform parent, Vector3 origin, Vector3 forward, float duration, S_Damage damageOnHit, S_Character[] excludeTargets = null)
		{
			_owner = owner;
			_parent = parent;
			_origin = origin;
			_forward = forward;
			_duration = duration;
			_damageOnHit = damageOnHit;

			_currentLifetime = 0f;

			OnFinished = new UnityEvent();
			OnCharacterHit = new UnityCharacterEvent();
			OnTargetHit = new UnityEvent<ITarget>();

			transform.position = origin;
			transform.forward = forward;

			// Starts small, and the excluded targets are appended to it.
			_alreadyHitTargets = new List<ITarget>(2);

			if (excludeTargets != null)
			{
				for (int i = 0; i < excludeTargets.Length; i++)
				{
					_alreadyHitTargets.Add(excludeTargets[i]);
				}
			}

			gameObject.SetActive(true);
		}

		public virtual Vector3 Origin
		{
			// Reports the live transform position rather than the stored _origin.
			get { return transform.position; }
		}
	}
}
