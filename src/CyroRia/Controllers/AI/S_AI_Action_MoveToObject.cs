/*
 * Walks toward the controller's referenced object at a configured index, treating a true result
 * from MoveTowardsObject as arrival.
 */
using UnityEngine;

namespace CyroRia.Controllers.AI
{
	/// <summary>
	/// Moves towards the referenced object with the given index.
	/// </summary>
	public class S_AI_Action_MoveToObject : S_AI_Action
	{
		private int _referenceIndex = 0;
		public S_AI_Action_MoveToObject(S_BehaviorAction actionDescription, S_EnemyController controller) : base(actionDescription, controller)
		{
			// The index arrives as a float and is rounded, so 1.6 selects element 2.
			_referenceIndex = Mathf.RoundToInt(actionDescription.Values[0]);
		}

		public override void StartAction()
		{
			base.StartAction();
			if (controller.MoveTowardsObject(controller.ReferencedObjects[_referenceIndex]))
			{
				state = AIActionState.Done;
			}
			else
			{
				state = AIActionState.Executing;
			}
		}

		public override void Tick(float deltaTime)
		{
			if (state == AIActionState.Executing)
			{
				// Movement is reissued every tick; OnComplete fires only when arrival happens
				// here, not in StartAction.
				if (controller.MoveTowardsObject(controller.ReferencedObjects[_referenceIndex]))
				{
					state = AIActionState.Done;
					OnComplete.Invoke();
				}
			}
		}
	}
}
