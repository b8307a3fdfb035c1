namespace CyroRia.Controllers.AI
{
	/// <summary>
	/// An AI brain decorator checking whether the parent character is casting.
	/// </summary>
	public class S_AI_Decorator_Casting : S_AI_Decorator
	{
		public S_AI_Decorator_Casting(S_BehaviorDecorator decoratorDescription, S_EnemyController controller) : base(decoratorDescription, controller)
		{
		}

		public override bool Evaluate()
		{
			// A ticked decorator requires a cast in progress, and an unticked one requires none.
			bool rawEvaluation = controller.Character.IsCasting;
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
