using UnityEngine;

namespace CyroRia.Controllers.AI
{
	/// <summary>
	/// Sets the <see cref="CyroRia.Controllers.S_EnemyController"/> to move towards the Player with the assigned stopping distance.
	/// </summary>
	public class S_AI_Action_MoveToEnemy : S_AI_Action
	{
		private float _stoppingDistance = 0.0f;

		public S_AI_Action_MoveToEnemy(S_BehaviorAction actionDescription, S_EnemyController controller) : base(actionDescription, controller)
		{
			// Values[0] is the distance at which approaching counts as finished.
			_stoppingDistance = actionDescription.Values[0];
		}

		/// <summary>
		/// Uses <see cref="CyroRia.Controllers.S_EnemyController.MoveTowardsEnemy(float)"/> to move the controlled character towards the currently focused enemy.
		/// </summary>
		public override void StartAction()
		{
			base.StartAction();
			// The check is strictly less than, so an enemy exactly at the stopping distance is
			// still approached.
			if (controller.Perception.CalculateDistanceToEnemy() < _stoppingDistance)
			{
				controller.StopMoving();
				state = AIActionState.Done;
			}
			else
			{
				// Zero is passed as the stopping distance, so stopping is left to the distance
				// checks here rather than to the controller.
				controller.MoveTowardsEnemy(0f);
			}
		}
		public override void Tick(float deltaTime)
		{
			if (state == AIActionState.Executing)
			{
				controller.MoveTowardsEnemy(0f);
				// Distance is checked after the move order has been refreshed. Reaching range
				// stops movement and raises OnComplete.
				if (controller.Perception.CalculateDistanceToEnemy() < _stoppingDistance)
				{
					state = AIActionState.Done;
					controller.StopMoving();
					OnComplete.Invoke();
				}
			}
		}
	}
}
