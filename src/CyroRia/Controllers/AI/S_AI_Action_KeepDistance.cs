/*
 * Moves the character to a point a set distance from its facing target, on the far side with a
 * random sideways offset, and stops once under 0.5 units of path remain.
 */
using UnityEngine;

namespace CyroRia.Controllers.AI
{
	public class S_AI_Action_KeepDistance : S_AI_Action
	{
		private float _distance;
		private Vector3 _desiredPosition;

		public S_AI_Action_KeepDistance(S_BehaviorAction actionDescription, S_EnemyController controller) : base(actionDescription, controller)
		{
			_distance = actionDescription.Values[0];
		}

		public override void StartAction()
		{
			base.StartAction();
			_desiredPosition = FindDesiredRetreatPosition();
			controller.MoveTowardsPosition(_desiredPosition);
			// Under 0.5 means already there; a path longer than twice the distance, such as over
			// 10 for a distance of 5, is not walked at all.
			if (controller.PathRemaining < 0.5f || controller.PathRemaining > _distance * 2f)
			{
				state = AIActionState.Done;
				controller.StopMoving();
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
				if (controller.PathRemaining < 0.5f)
				{
					state = AIActionState.Done;
					controller.StopMoving();
				}
				else
				{
					state = AIActionState.Executing;
				}
			}
		}

		/// <summary>
		/// Attempts to find new position, <see cref="_distance"/> unity units away from target.
		/// </summary>
		/// <returns></returns>
		private Vector3 FindDesiredRetreatPosition()
		{
			Vector3 towardsTargetDirection = controller.Character.FacingTarget.position - controller.Character.transform.position;
			Vector3 towardslateralDirection = Vector3.ProjectOnPlane(Vector3.Cross(Vector3.up, towardsTargetDirection), Vector3.up).normalized * towardsTargetDirection.magnitude;
			// The lateral vector matches the target vector's length, so the random share tilts the
			// away direction by up to 45 degrees on level ground before it is scaled to _distance.
			return controller.Character.FacingTarget.position + (-towardsTargetDirection + towardslateralDirection * Random.Range(-1f, 1f)).normalized * _distance;
		}
	}
}
