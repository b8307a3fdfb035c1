using UnityEngine;

namespace CyroRia.Controllers.AI
{
	/// <summary>
	/// An AI brain decorator checking if the current enemy is within a certain distance - used to close a specified distance and attack.
	/// </summary>
	public class S_AI_Decorator_DistanceToEnemyLessThan : S_AI_Decorator
	{

		private float _distanceToEnemy;

		public S_AI_Decorator_DistanceToEnemyLessThan(S_BehaviorDecorator decoratorDescription, S_EnemyController controller) : base(decoratorDescription, controller)
		{
			// Values[0] is the distance limit, in the same units as DistanceToEnemy.
			_distanceToEnemy = decoratorDescription.Values[0];
		}

		public override bool Evaluate()
		{
			// The limit is inclusive: an enemy exactly at the limit counts as close enough.
			bool rawEvaluation = controller.Perception.EnemyInFocus != null && controller.Perception.DistanceToEnemy <= _distanceToEnemy;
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
