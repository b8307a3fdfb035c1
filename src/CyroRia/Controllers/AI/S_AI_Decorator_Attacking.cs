namespace CyroRia.Controllers.AI
{
	/// <summary>
	/// An AI brain decorator checking whether the parent character is attacking.
	/// </summary>
	public class S_AI_Decorator_Attacking : S_AI_Decorator
	{
		public S_AI_Decorator_Attacking(S_BehaviorDecorator decoratorDescription, S_EnemyController controller) : base(decoratorDescription, controller)
		{
		}

		public override bool Evaluate()
		{
			// A ticked decorator requires an attack in progress, and an unticked one requires
			// none.
			bool rawEvaluation = controller.Character.IsAttacking;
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
