namespace CyroRia.Controllers.AI
{
	/// <summary>
	/// An AI brain decorator checking whether the controller knows about a current enemy.
	/// </summary>
	public class S_AI_Decorator_InCombat : S_AI_Decorator
	{
		public S_AI_Decorator_InCombat(S_BehaviorDecorator decoratorDescription, S_EnemyController controller) : base(decoratorDescription, controller)
		{
		}

		public override bool Evaluate()
		{
			// A ticked decorator requires being in combat, and an unticked one requires not being
			// in combat.
			bool rawEvaluation = controller.InCombat;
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
