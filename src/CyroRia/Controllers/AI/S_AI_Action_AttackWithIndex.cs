using UnityEngine;
using CyroRia.Combat;

namespace CyroRia.Controllers.AI
{
	/// <summary>
	/// Attack with specific attackIndex
	/// </summary>
	public class S_AI_Action_AttackWithIndex : S_AI_Action
	{
		private int _desiredAttackIndex = 0;

		/// <summary>
		/// AI Action for performing actions with specific index.
		/// Note that we can receive the attack animation notifies either from the Character or Weapon.
		/// </summary>
		/// <param name="actionDescription"></param>
		/// <param name="controller"></param>
		public S_AI_Action_AttackWithIndex(S_BehaviorAction actionDescription, S_EnemyController controller) : base(actionDescription, controller)
		{
			// Values[0] holds the attack index as a float. Mathf.RoundToInt maps 1.6 to 2, and
			// rounds halves to even, so 2.5 becomes 2.
			_desiredAttackIndex = Mathf.RoundToInt(actionDescription.Values[0]);
			// Listeners are added once per action instance and never removed. Every instance built
			// for this character receives each of its attacks, deaths and stuns, but only an
			// executing instance acts on them.
			controller.Character.OnAttack.AddListener(AttackComplete);
			controller.Character.Stats.OnDeath.AddListener((_) => AttackCanceled());
			controller.Character.OnStunned.AddListener(AttackCanceled);
		}
		/// <summary>
		/// Triggered when the action was completed.
		/// </summary>
		void AttackComplete()
		{
			// Finishing raises OnComplete, so the brain's completion handler runs from inside the
			// character's attack event.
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
			OnComplete.Invoke();
		}
		/// <summary>
		/// Runs the attack with default parameters from the brain state that would have triggered this action.
		/// </summary>
		public override void StartAction()
		{
			base.StartAction();
			// Both the attack call and the stun check must pass. Otherwise the action ends Done at
			// once and raises no OnComplete.
			if (controller.Character.Attack(_desiredAttackIndex) && !controller.Character.IsStunned)
			{
				state = AIActionState.Executing;
				controller.StopMoving();
			}
			else
			{
				state = AIActionState.Done;
			}
		}
		public override void Tick(float deltaTime)
		{
			base.Tick(deltaTime);
			//Check if some other action or decider has interrupted attack.
			if (Executing && !controller.Character.IsAttacking)
			{
				// While executing, the same indexed attack is issued again whenever the character
				// has stopped attacking. The action therefore stays Executing until an attack,
				// death or stun event ends it.
				controller.Character.Attack(_desiredAttackIndex);
			}
		}
	}
}
