namespace CyroRia.Controllers.AI
{
	/// <summary>
	/// An AI brain decorator checking if any attack is ready.
	/// </summary>
	public class S_AI_Decorator_AnyAttackReady : S_AI_Decorator
	{

		public S_AI_Decorator_AnyAttackReady(S_BehaviorDecorator decoratorDescription, S_EnemyController controller) : base(decoratorDescription, controller)
		{
		}

		public override bool Evaluate()
		{
			bool rawEvaluation = controller.Character.Stats.AnyAttackReady();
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
