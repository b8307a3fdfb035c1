using UnityEngine;

namespace CyroRia.Controllers.AI
{
	/// <summary>
	/// An AI brain decorator checking if a specific skill is ready to be cast - takes cooldown into account.
	/// </summary>
	public class S_AI_Decorator_SkillCooldownReady : S_AI_Decorator
	{
		int _abilityIndex;
		public S_AI_Decorator_SkillCooldownReady(S_BehaviorDecorator decoratorDescription, S_EnemyController controller) : base(decoratorDescription, controller)
		{
			_abilityIndex = Mathf.RoundToInt(decoratorDescription.Values[0]);
		}

		public override bool Evaluate()
		{
			// An index beyond the skill list returns false whether ticked or not, so it is never
			// negated into a pass.
			if (controller.Character.Skills.ActiveSkills.Count <= _abilityIndex)
			{
				return false;
			}
			// Readiness includes the skill's cooldown.
			bool rawEvaluation = controller.Character.Skills.ActiveSkills[_abilityIndex].IsReady;
			//Acts as a switch on whether the value is evaluated normally, or negated.
			if (ticked)
			{
				return rawEvaluation;
			}
			else
			{
				return !rawEvaluation;
			}
		}
	}
}
