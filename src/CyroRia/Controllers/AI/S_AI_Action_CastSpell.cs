using UnityEngine;

namespace CyroRia.Controllers.AI
{
	/// <summary>
	/// Cast skill with given skill index.
	/// </summary>
	public class S_AI_Action_CastSpell : S_AI_Action
	{
		private int _desiredSkillIndex = 0;
		private bool _spellQueued;

		public S_AI_Action_CastSpell(S_BehaviorAction actionDescription, S_EnemyController controller) : base(actionDescription, controller)
		{
			// Values[0] is rounded to the index into ActiveSkills that every handler below uses.
			_desiredSkillIndex = Mathf.RoundToInt(actionDescription.Values[0]);
			controller.Character.OnSpellCast.AddListener(SpellComplete);
			controller.Character.OnSpellCastAnimEnd.AddListener(SpellAnimComplete);
			controller.Character.Stats.OnDeath.AddListener((_) => SpellCanceled());
			controller.Character.OnStunned.AddListener(SpellCanceled);
		}

		/// <summary>
		/// Triggered when the action was completed.
		/// </summary>
		void SpellComplete()
		{
			// The skill takes effect when the character raises OnSpellCast, not when StartAction
			// is called.
			if (state != AIActionState.Executing)
			{
				return;
			}
			controller.Character.Skills.ActiveSkills[_desiredSkillIndex].DemandExecution();
			state = AIActionState.Done;
			OnComplete.Invoke();
		}
		void SpellAnimComplete()
		{
			// Passes the end of the cast animation on to the same skill index.
			controller.Character.Skills.ActiveSkills[_desiredSkillIndex].AnimationEnd();
		}
		/// <summary>
		/// Triggered when completion of the spell cast is canceled before the animation ends.
		/// </summary>
		void SpellCanceled()
		{
			state = AIActionState.Done;
			OnComplete.Invoke();
		}

		/// <summary>
		/// Runs the spell action.
		/// </summary>
		public override void StartAction()
		{
			base.StartAction();
			// The cast is kept only if it was accepted and the character is not stunned.
			if (controller.Character.CastSpell(_desiredSkillIndex) && !controller.Character.IsStunned)
			{
				_spellQueued = false;
				state = AIActionState.Executing;
				controller.StopMoving();
			}
			else
			{
				// A rejected cast marks the spell as queued. The next Tick calls StartAction
				// again, and keeps doing so until a cast is accepted.
				_spellQueued = true;
				state = AIActionState.Done;
			}
		}
		public override void Tick(float deltaTime)
		{
			base.Tick(deltaTime);
			if (_spellQueued)
			{
				StartAction();
			}
		}
	}
}
