using UnityEngine;

namespace CyroRia.Controllers.AI
{
	/// <summary>
	/// Decorator checking if the AI's health is above a given threshold.
	/// </summary>
	public class S_AI_Decorator_HPAboveThreshold : S_AI_Decorator
	{
		private float _valueThreshold;

		public S_AI_Decorator_HPAboveThreshold(S_BehaviorDecorator decoratorDescription, S_EnemyController controller) : base(decoratorDescription, controller)
		{
			_valueThreshold = decoratorDescription.Values[0];
		}

		public override bool Evaluate()
		{
			// The comparison is strictly greater: a ratio of 0.5 against a threshold of 0.5 gives
			// false, so an unticked decorator passes.
			bool decision = controller.Character.Stats.HPRatio > _valueThreshold;
			//Acts as a switch on whether the value is evaluated normally, or negated.
			if (ticked)
			{
				return decision;
			}
			else
			{
				return !decision;
			}
		}
	}
}
