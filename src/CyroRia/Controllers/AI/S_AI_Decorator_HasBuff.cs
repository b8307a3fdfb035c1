using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Controllers.AI
{
	/// <summary>
	/// An AI brain decorator checking if the controlled character determined by the controller has a given buff.
	/// </summary>
	public class S_AI_Decorator_HasBuff : S_AI_Decorator
	{
		private BuffType _buffType;

		public S_AI_Decorator_HasBuff(S_BehaviorDecorator decoratorDescription, S_EnemyController controller) : base(decoratorDescription, controller)
		{
			// Values[0] is rounded and cast to the BuffType enum by its numeric value.
			_buffType = (BuffType)Mathf.RoundToInt(decoratorDescription.Values[0]);
		}

		public override bool Evaluate()
		{
			bool rawEvaluation = controller.Character.HasBuffOfType(_buffType);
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
