/*
 * Jumps the character to a point short of the focused enemy and, on landing, starts the indexed
 * attack without an animation. While executing, it finishes and raises OnComplete when an attack
 * event, the attack's own completion, death or a stun arrives. If the character is stunned at
 * start, it marks itself done and queues a retry that each Tick repeats.
 */
using UnityEngine;

namespace CyroRia.Controllers.AI
{
	/// <summary>
	/// Jump towards enemy and land an attack upon reaching the end.
	/// </summary>
	public class S_AI_Action_JumpAttack : S_AI_Action
	{
		private float _stoppingDistance = 0;
		private int _attackindex = 0;
		private bool _attackQueued = false;

		public S_AI_Action_JumpAttack(S_BehaviorAction actionDescription, S_EnemyController controller) : base(actionDescription, controller)
		{
			_stoppingDistance = actionDescription.Values[0];
			_attackindex = Mathf.RoundToInt(actionDescription.Values[1]);
			controller.Character.OnAttack.AddListener(LandAttackComplete);
			controller.Character.Stats.OnDeath.AddListener((_) => AttackCanceled());
			controller.Character.Stats.GetAttack(_attackindex).OnAttackCompleted.AddListener(() => AttackCanceled());
			controller.Character.OnStunned.AddListener(AttackCanceled);
			// This listener has no Executing check, so every landing of this character starts this
			// attack.
			controller.Character.OnJumpLanded.AddListener(() => controller.Character.Stats.StartAttackNoAnimation(_attackindex));
		}
		/// <summary>
		/// Triggered when the action was completed.
		/// </summary>
		void LandAttackComplete()
		{
			if (!Executing) return;
			state = AIActionState.Done;
			OnComplete.Invoke();
		}
		/// <summary>
		/// Triggered when completion of attack is canceled before the animation ends.
		/// </summary>
		void AttackCanceled()
		{
			if (!Executing) return;
			state = AIActionState.Done;
			controller.Character.InterruptAttack();
			OnComplete.Invoke();
		}
		/// <summary>
		/// Start jump.
		/// </summary>
		public override void StartAction()
		{
			base.StartAction();
			if (!controller.Character.IsStunned)
			{
				_attackQueued = false;
				Vector3 targetPos = controller.Perception.EnemyInFocus.transform.position;
				Vector3 towardsTargetDirection = targetPos - controller.transform.position;
				// Lands the stopping distance short of the target along the line from the
				// controller: an enemy 10 units away with a distance of 2 gives a point 8 units
				// out.
				controller.Character.JumpToLocation(targetPos - towardsTargetDirection.normalized * _stoppingDistance);
				controller.StopMoving();
				state = AIActionState.Executing;
			}
			else
			{
				_attackQueued = true;
				state = AIActionState.Done;
			}
		}
		public override void Tick(float deltaTime)
		{
			base.Tick(deltaTime);
			if (_attackQueued)
			{
				StartAction();
			}
		}
	}
}
