using UnityEngine;

namespace CyroRia.Controllers.AI
{
	/// <summary>
	/// An AI brain decorator checking if the AI has a specific indexed attack, and if it's ready to use.
	/// </summary>
	public class S_AI_Decorator_IndexedAttackReady : S_AI_Decorator
	{
		private int _attackIndex;

		public S_AI_Decorator_IndexedAttackReady(S_BehaviorDecorator decoratorDescription, S_EnemyController controller) : base(decoratorDescription, controller)
		{
			// Values[0] is rounded to the attack index whose readiness is checked.
			_attackIndex = Mathf.RoundToInt(decoratorDescription.Values[0]);
		}

		public override bool Evaluate()
		{
			bool rawEvaluation = controller.Character.Stats.AttackReady(_attackIndex);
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
