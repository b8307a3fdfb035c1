using UnityEngine;

namespace CyroRia.Controllers.AI
{
	/// <summary>
	/// An AI brain decorator checking if the agent has direct line of sight with the current enemy.
	/// </summary>
	public class S_AI_Decorator_InLineOfSight : S_AI_Decorator
	{

		public S_AI_Decorator_InLineOfSight(S_BehaviorDecorator decoratorDescription, S_EnemyController controller) : base(decoratorDescription, controller)
		{
		}

		public override bool Evaluate()
		{
			// With no focused enemy the raw result is false, so an unticked decorator passes.
			bool rawEvaluation = controller.Perception.EnemyInFocus != null && controller.Perception.FocusedEnemyInViewCone();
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
