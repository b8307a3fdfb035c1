using UnityEngine;

namespace CyroRia.Controllers.AI
{
	/// <summary>
	/// An AI brain decorator checking if the agent is within an attack range from the current enemy.
	/// </summary>
	public class S_AI_Decorator_InAttackRange : S_AI_Decorator
	{

		int _attackIndex;

		public S_AI_Decorator_InAttackRange(S_BehaviorDecorator decoratorDescription, S_EnemyController controller) : base(decoratorDescription, controller)
		{
			// Values[0] is rounded to the attack whose range is checked.
			_attackIndex = Mathf.RoundToInt(decoratorDescription.Values[0]);
		}

		public override bool Evaluate()
		{
			// The null check comes first, so with no focused enemy the raw result is false and an
			// unticked decorator passes. The distance is inclusive of the attack range, and the
			// enemy must also be in the view cone.
			bool rawEvaluation = controller.Perception.EnemyInFocus != null && controller.Perception.DistanceToEnemy <= controller.Character.Stats.AttackRange(_attackIndex) && controller.Perception.FocusedEnemyInViewCone();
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
