/*
 * Picks one referenced object at random each time the action starts and walks toward it until
 * MoveTowardsObject reports arrival.
 */
using UnityEngine;

namespace CyroRia.Controllers.AI
{
	/// <summary>
	/// Moves to a random object among the list of assigned <see cref="CyroRia.Controllers.S_EnemyController.ReferencedObjects"/> in the controller.
	/// </summary>
	public class S_AI_Action_MoveToRandomObject : S_AI_Action
	{
		private Transform _pickedObject;

		public S_AI_Action_MoveToRandomObject(S_BehaviorAction actionDescription, S_EnemyController controller) : base(actionDescription, controller)
		{
		}

		public override void StartAction()
		{
			base.StartAction();
			// Chosen once per start and kept, so Tick keeps heading to the same object instead of
			// choosing again.
			_pickedObject = controller.ReferencedObjects.GetRandomItem<Transform>();
			if (controller.MoveTowardsObject(_pickedObject))
			{
				// Arriving on the first call finishes without raising OnComplete.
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
				if (controller.MoveTowardsObject(_pickedObject))
				{
					state = AIActionState.Done;
					OnComplete.Invoke();
				}
			}
		}
	}
}
