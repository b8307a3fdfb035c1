/*
 * Holds the character still for a configured number of seconds, adding up tick time and raising
 * OnComplete once it reaches the duration.
 */
namespace CyroRia.Controllers.AI
{
	/// <summary>
	/// Waits for a given period of time.
	/// </summary>
	public class S_AI_Action_Wait : S_AI_Action
	{
		private float timePassed;

		private float duration;
		public S_AI_Action_Wait(S_BehaviorAction actionDescription, S_EnemyController controller) : base(actionDescription, controller)
		{
			timePassed = 0.0f;
			duration = actionDescription.Values[0];
		}

		public override void ResetAction()
		{
			base.ResetAction();
			// Clearing the timer lets the same instance wait the full duration again after a
			// reset.
			timePassed = 0f;
		}

		public override void Tick(float deltaTime)
		{
			if (state == AIActionState.Executing)
			{
				timePassed += deltaTime;
				//Stop moving without stopping execution.
				controller.StopMoving();
				if (timePassed >= duration)
				{
					state = AIActionState.Done;
					OnComplete.Invoke();
				}
			}
		}
	}
}
