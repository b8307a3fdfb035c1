using UnityEngine;

namespace CyroRia.Controllers.AI
{
	/// <summary>
	/// SO_AI_Action asset for casting a skill instantly.
	/// </summary>
	public class S_AI_Action_UseSkillInstant : S_AI_Action
	{
		private int _skillIndex = 0;
		public S_AI_Action_UseSkillInstant(S_BehaviorAction actionDescription, S_EnemyController controller) : base(actionDescription, controller)
		{
			// Values[0] is rounded to an index into ActiveSkills.
			_skillIndex = Mathf.RoundToInt(actionDescription.Values[0]);
		}

		/// <summary>
		/// Cast the ability instantly.
		/// </summary>
		public override void StartAction()
		{
			base.StartAction();
			// The action completes within StartAction, so OnComplete re-enters the brain during
			// this call.
			controller.Character.Skills.ActiveSkills[_skillIndex].DemandExecution();
			state = AIActionState.Done;
			OnComplete.Invoke();
		}
	}
}
