using UnityEngine;

namespace CyroRia.Controllers.AI
{
	/// <summary>
	/// SO_AI_Action asset for performing a main attack.
	/// </summary>
	public class S_AI_Action_MainAttack : S_AI_Action
	{
		private bool _attackQueued = false;
		/// <summary>
		/// AI Action for performing actions with a weapon.
		/// Note that we can receive the attack animation notifies either from the Character or Weapon.
		/// </summary>
		/// <param name="actionDescription"></param>
		/// <param name="controller"></param>
		public S_AI_Action_MainAttack(S_BehaviorAction actionDescription, S_EnemyController controller) : base(actionDescription, controller)
		{
			controller.Character.OnAttack.AddListener(AttackComplete);
			controller.Character.Stats.OnDeath.AddListener((_) => AttackCanceled());
			controller.Character.OnStunned.AddListener(AttackCanceled);
		}
		/// <summary>
		/// Triggered when the action was completed.
		/// </summary>
		void AttackComplete()
		{
			state = AIActionState.Done;
			OnComplete.Invoke();
		}
		/// <summary>
		/// Triggered when completion of attack is canceled before the animation ends.
		/// </summary>
		void AttackCanceled()
		{
			state = AIActionState.Done;
			OnComplete.Invoke();
		}
		/// <summary>
		/// Runs the attack with default parameters from the brain state that would have triggered this action.
		/// </summary>
		public override void StartAction()
		{
			base.StartAction();
			// The main attack is always attack index 0.
			if (controller.Character.Attack(0) && !controller.Character.IsStunned)
			{
				_attackQueued = false;
				state = AIActionState.Executing;
				controller.StopMoving();
			}
			else
			{
				// A failed or stunned start is retried on every Tick until an attack is accepted.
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
