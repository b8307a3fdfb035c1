using UnityEngine;

namespace CyroRia.Controllers.AI
{
	/// <summary>
	/// An AI brain decorator checking if a newly generated, random value is less than a set value.
	/// </summary>
	public class S_AI_Decorator_RandomValueLessThan : S_AI_Decorator
	{
		private float _valueThreshold;

		private bool _determined = false;
		private bool _lastDecision = false;

		public S_AI_Decorator_RandomValueLessThan(S_BehaviorDecorator decoratorDescription, S_EnemyController controller) : base(decoratorDescription, controller)
		{
			_determined = false;
			// Values[0] is the probability of a true draw. For example, 0.3 gives about 30
			// percent, 0 never draws true, and 1 or more always does.
			_valueThreshold = decoratorDescription.Values[0];
		}

		public override void ResetDecorator()
		{
			base.ResetDecorator();
			_determined = false;
		}

		public override bool Evaluate()
		{
			bool decision = _lastDecision;
			// One draw is made and reused on every evaluation until ResetDecorator. The choice
			// therefore stays stable while a branch runs, instead of flickering each tick.
			if (!_determined)
			{
				_determined = true;
				decision = _lastDecision = Random.value < _valueThreshold;
			}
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
