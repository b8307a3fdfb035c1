namespace CyroRia.Controllers.AI
{
	/// <summary>
	/// Behavior tree class used at run time.
	/// </summary>
	public class S_AI_Brain
	{
		//May not want to keep track of current state like this, potential for off-by-one errors + some edge cases can break it, but I haven't encountered those yet.
		private S_AI_BrainState[] states;
		private S_EnemyController controller;
		private S_AI_BrainState rootState;

		public float TickInterval => tickDuration;

		private float tickTimer;
		private float tickDuration;

		private S_AI_BrainState currentlyRunningState;

		/// <summary>
		/// Constructs a new brain at runtime based off the behavior tree asset.
		/// </summary>
		/// <param name="behaviorTree"></param>
		/// <param name="controller"></param>
		public S_AI_Brain(SO_BehaviorTree behaviorTree, S_EnemyController controller)
		{
			//Copy all the tree data.
			this.controller = controller;
			tickTimer = 0f;
			// The interval is read from the asset once; later changes to the asset do not affect
			// this brain.
			tickDuration = behaviorTree.TickInterval;

			// States keep the asset's node order, so ChildNodes entries, which are asset node
			// indices, map straight into this array.
			states = new S_AI_BrainState[behaviorTree.Nodes.Length];
			for (int i = 0; i < states.Length; i++)
			{
				states[i] = new S_AI_BrainState(behaviorTree.Nodes[i]);
			}
			for (int i = 0; i < behaviorTree.Nodes.Length; i++)
			{
				System.Collections.Generic.List<S_AI_BrainState> childrenActual = new System.Collections.Generic.List<S_AI_BrainState>(1);
				for (int j = 0; j < behaviorTree.Nodes[i].ChildNodes.Length; j++)
				{
					// A child index outside the node array throws here while the brain is built.
					childrenActual.Add(states[behaviorTree.Nodes[i].ChildNodes[j]]);
				}
				states[i].AddChildren(childrenActual.ToArray());
				System.Collections.Generic.List<S_AI_Action> brainStateActions = new System.Collections.Generic.List<S_AI_Action>(1);
				for (int j = 0; j < behaviorTree.Nodes[i].Actions.Length; j++)
				{
					switch (behaviorTree.Nodes[i].Actions[j].ActionType)
					{
						case AIActionType.Wait:
							brainStateActions.Add(new S_AI_Action_Wait(behaviorTree.Nodes[i].Actions[j], controller));
							break;
						case AIActionType.MoveToObject:
							brainStateActions.Add(new S_AI_Action_MoveToObject(behaviorTree.Nodes[i].Actions[j], controller));
							break;
						case AIActionType.MoveToEnemy:
							brainStateActions.Add(new S_AI_Action_MoveToEnemy(behaviorTree.Nodes[i].Actions[j], controller));
							break;
						case AIActionType.MainAttack:
							brainStateActions.Add(new S_AI_Action_MainAttack(behaviorTree.Nodes[i].Actions[j], controller));
							break;
						case AIActionType.IndexedAttack:
							brainStateActions.Add(new S_AI_Action_AttackWithIndex(behaviorTree.Nodes[i].Actions[j], controller));
							break;
						case AIActionType.UseSkillInstant:
							brainStateActions.Add(new S_AI_Action_UseSkillInstant(behaviorTree.Nodes[i].Actions[j], controller));
							break;
						case AIActionType.Guard:
							brainStateActions.Add(new S_AI_Action_Wait(behaviorTree.Nodes[i].Actions[j], controller));
							break;
						case AIActionType.JumpAttack:
							brainStateActions.Add(new S_AI_Action_JumpAttack(behaviorTree.Nodes[i].Actions[j], controller));
							break;
						case AIActionType.CastSpell:
							brainStateActions.Add(new S_AI_Action_CastSpell(behaviorTree.Nodes[i].Actions[j], controller));
							break;
						case AIActionType.KeepDistance:
							brainStateActions.Add(new S_AI_Action_KeepDistance(behaviorTree.Nodes[i].Actions[j], controller));
							break;
						case AIActionType.MoveToRandomObject:
							brainStateActions.Add(new S_AI_Action_MoveToRandomObject(behaviorTree.Nodes[i].Actions[j], controller));
							break;
						// Unknown action types are dropped, so the action order in a state can be
						// shorter than in the asset.
						default:
							break;
					}
				}
				states[i].AddActions(brainStateActions.ToArray());
				System.Collections.Generic.List<S_AI_Decorator> brainStateDecorators = new System.Collections.Generic.List<S_AI_Decorator>(1);
				for (int j = 0; j < behaviorTree.Nodes[i].Decorators.Length; j++)
				{
					switch (behaviorTree.Nodes[i].Decorators[j].DecoratorType)
					{
						case AIDecoratorType.InCombat:
							brainStateDecorators.Add(new S_AI_Decorator_InCombat(behaviorTree.Nodes[i].Decorators[j], controller));
							break;
						case AIDecoratorType.InAttackRange:
							brainStateDecorators.Add(new S_AI_Decorator_InAttackRange(behaviorTree.Nodes[i].Decorators[j], controller));
							break;
						case AIDecoratorType.InLineOfSight:
							brainStateDecorators.Add(new S_AI_Decorator_InLineOfSight(behaviorTree.Nodes[i].Decorators[j], controller));
							break;
						case AIDecoratorType.DistanceToEnemyLessThan:
							brainStateDecorators.Add(new S_AI_Decorator_DistanceToEnemyLessThan(behaviorTree.Nodes[i].Decorators[j], controller));
							break;
						case AIDecoratorType.RandomValueLessThan:
							brainStateDecorators.Add(new S_AI_Decorator_RandomValueLessThan(behaviorTree.Nodes[i].Decorators[j], controller));
							break;
						case AIDecoratorType.AnyAttackReady:
							brainStateDecorators.Add(new S_AI_Decorator_AnyAttackReady(behaviorTree.Nodes[i].Decorators[j], controller));
							break;
						case AIDecoratorType.IndexedAttackReady:
							brainStateDecorators.Add(new S_AI_Decorator_IndexedAttackReady(behaviorTree.Nodes[i].Decorators[j], controller));
							break;
						case AIDecoratorType.SkillCooldownReady:
							brainStateDecorators.Add(new S_AI_Decorator_SkillCooldownReady(behaviorTree.Nodes[i].Decorators[j], controller));
							break;
						case AIDecoratorType.HasBuffOfType:
							brainStateDecorators.Add(new S_AI_Decorator_HasBuff(behaviorTree.Nodes[i].Decorators[j], controller));
							break;
						case AIDecoratorType.IsAttacking:
							brainStateDecorators.Add(new S_AI_Decorator_Attacking(behaviorTree.Nodes[i].Decorators[j], controller));
							break;
						case AIDecoratorType.HPAboveThreshold:
							brainStateDecorators.Add(new S_AI_Decorator_HPAboveThreshold(behaviorTree.Nodes[i].Decorators[j], controller));
							break;
						case AIDecoratorType.HasInjuredAllies:
							brainStateDecorators.Add(new S_AI_Decorator_HasInjuriedAllies(behaviorTree.Nodes[i].Decorators[j], controller));
							break;
						case AIDecoratorType.HasAllies:
							brainStateDecorators.Add(new S_AI_Decorator_HasAllies(behaviorTree.Nodes[i].Decorators[j], controller));
							break;
						case AIDecoratorType.IsCasting:
							brainStateDecorators.Add(new S_AI_Decorator_Casting(behaviorTree.Nodes[i].Decorators[j], controller));
							break;
						case AIDecoratorType.EnemyBehindBack:
							brainStateDecorators.Add(new S_AI_Decorator_EnemyBehindBack(behaviorTree.Nodes[i].Decorators[j], controller));
							break;
						case AIDecoratorType.IsUncontrollable:
							brainStateDecorators.Add(new S_AI_Decorator_IsUncontrollable(behaviorTree.Nodes[i].Decorators[j], controller));
							break;
						// Unknown decorator types are dropped, so that node evaluates without
						// them.
						default:
							break;
					}
				}
				states[i].AddDecorators(brainStateDecorators.ToArray());
			}
			//And subscribe to their completion notices.
			for (int i = 0; i < states.Length; i++)
			{
				if (states[i].Actions != null)
				{
					for (int j = 0; j < states[i].Actions.Length; j++)
					{
						if (states[i].Actions[j] != null)
						{
							// Every action's completion goes to this one handler, whichever state
							// owns the action.
							states[i].Actions[j].OnComplete.AddListener(OnActionComplete);
						}
					}
				}
			}
			//Root is always the 0th element.
			rootState = states[0];
		}
		void OnActionComplete()
		{
			//If we just executed the last action in our state, that means this brain state is done and we can move back to the father and check the next node, if any.
			if (currentlyRunningState != null && currentlyRunningState.LastActionExecuting)
			{
				// Setting the timer to the interval makes the following Tick(0.1) exceed it. The
				// next state is then chosen at once instead of after a full interval.
				tickTimer = tickDuration;
				// This reset runs only when the state's last action finished, and clears every
				// node so the tree is chosen again from the root.
				rootState.ResetAll();
				currentlyRunningState = null;
			}
			// The fixed 0.1 is added to the timer like real elapsed time.
			Tick(0.1f);
		}
		/// <summary>
		/// Progresses through the tree. Will fail if the tick interval hasn't passed yet.
		/// </summary>
		/// <param name="deltaTime"></param>
		/// <returns>False if tick interval hasn't passed.</returns>
		public bool Tick(float deltaTime)
		{
			tickTimer += deltaTime;
			// The comparison is strictly greater, so a timer exactly equal to the interval does
			// not tick.
			if (tickTimer > tickDuration)
			{
				if (currentlyRunningState == null)
				{
					// The state is chosen only when none is running, so a running state keeps
					// control across ticks.
					currentlyRunningState = rootState.GetExecutingState();
				}
				if (currentlyRunningState != null)
				{
					// The accumulated timer, not the frame delta, is what gets passed down as the
					// action's delta.
					if (currentlyRunningState.TickState(tickTimer))
					{
						rootState.ResetAll();
						currentlyRunningState = null;
					}
				}
				else
				{
					// When no state qualifies, the whole tree is reset so decorators such as the
					// random one draw again next tick.
					rootState.ResetAll();
				}
				// Subtracting keeps the overshoot. For example, interval 0.5 and timer 0.7 leave
				// 0.2 toward the next tick.
				tickTimer -= tickDuration;
				return true;
			}
			return false;
		}
	}


	/// <summary>
	/// The class holding the actual state of the behavior tree in a node.
	/// </summary>
	public class S_AI_BrainState
	{
		private S_AI_BrainState[] childNodes;
		private S_AI_Action[] actions;
		private S_AI_Decorator[] decorators;

		public S_AI_BrainState[] ChildNodes => childNodes;
		public S_AI_Action[] Actions => actions;
		public S_AI_Decorator[] Decorators => decorators;


		/// <summary>
		/// This is static, so it is shared by every brain and every state; Executing is true only
		/// for the last state that set it.
		/// </summary>
		private static S_AI_BrainState CurrentlyExecuting;

		public bool LastActionExecuting => executingLastAction;

		public bool Executing
		{
			get
			{
				return CurrentlyExecuting == this;
			}
		}

		private bool executingLastAction = false;

		public S_AI_BrainState(S_BehaviorNode node)
		{
			// The node argument is not read; children, actions and decorators arrive through the
			// Add methods.
			childNodes = new S_AI_BrainState[0];
			actions = new S_AI_Action[0];
			decorators = new S_AI_Decorator[0];
		}

		public void AddChildren(S_AI_BrainState[] childNodes)
		{
			this.childNodes = childNodes;
		}

		public void AddActions(S_AI_Action[] actions)
		{
			this.actions = actions;
		}

		public void AddDecorators(S_AI_Decorator[] decorators)
		{
			this.decorators = decorators;
		}

		/// <summary>
		/// This is a depth-first search. A failing decorator rejects the node and its whole
		/// subtree, and the first incomplete action makes the node itself the choice.
		/// </summary>
		public S_AI_BrainState GetExecutingState()
		{
			for (int i = 0; i < decorators.Length; i++)
			{
				if (!decorators[i].Evaluate())
				{
					return null;
				}
			}

			if (actions.Length > 0)
			{
				//If there's any action that is not complete, that's in execution.
				for (int i = 0; i < actions.Length; i++)
				{
					if (!actions[i].Complete)
					{
						return this;
					}
				}
			}

			// Children are tried in asset order, and the first one that yields a state wins.
			for (int i = 0; i < childNodes.Length; i++)
			{
				var nextExecutableState = childNodes[i].GetExecutingState();
				if (nextExecutableState != null)
				{
					return nextExecutableState;
				}
			}
			return null;
		}

		/// <summary>
		/// This starts the first ready action or ticks the first executing one, one action per
		/// call. It returns true only when no action is ready or executing, meaning the state is
		/// finished.
		/// </summary>
		public bool TickState(float deltaTime)
		{
			CurrentlyExecuting = this;
			for (int i = 0; i < actions.Length; i++)
			{
				if (actions[i].Ready)
				{
					actions[i].StartAction();
					//Mark whether we've just executed the last action, to exit and instantly execute other states.
					executingLastAction = i == actions.Length - 1;
					return false;
				}
				else if (actions[i].Executing)
				{
					actions[i].Tick(deltaTime);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// This returns true while this node or a descendant is executing, which stops sibling
		/// nodes from running in the same tick.
		/// </summary>
		public bool Tick(float deltaTime)
		{
			//If we're executing an action, tick it - return true to prevent other states from evaluating - there is but a single possible execution path at any time;
			for (int i = 0; i < actions.Length; i++)
			{
				if (actions[i].Executing)
				{
					actions[i].Tick(deltaTime);
					if (actions[i].Complete)
					{
						// An action that finishes during its tick resets this node and returns
						// false, so the parent may pick another branch.
						ResetAll();
						return false;
					}
					CurrentlyExecuting = this;
					return true;
				}
			}

			//Return false if any conditions fail, with all branches and elements in this state reset.
			CurrentlyExecuting = this;

			for (int i = 0; i < decorators.Length; i++)
			{
				if (!decorators[i].Evaluate())
				{
					ResetAll();
					return false;
				}
			}

			//Choose the first ready action and set it to run, then stop ticking, as there can be only one execution path at a time.
			for (int i = 0; i < actions.Length; i++)
			{
				if (!actions[i].Complete)
				{
					if (actions[i].Ready)
					{
						actions[i].StartAction();
						// An action that completes inside StartAction does not stop the loop, so
						// the next ready action can also start in the same tick.
						if (!actions[i].Complete)
						{
							//Return true again, to short circuit the tick and prevent same-tick execution.
							CurrentlyExecuting = this;
							return true;
						}
					}
				}
			}

			bool success = false;
			//Tick the first child that can activate and return true if so.
			for (int i = 0; i < childNodes.Length; i++)
			{
				// Once one child succeeds, later children are skipped and not ticked.
				if (!success && childNodes[i].Tick(deltaTime))
				{
					//Recursively sets itself as current implementation so all parent nodes know there is an executing state.
					CurrentlyExecuting = this;
					success = true;
				}
			}

			if (!success)
			{
				for (int i = 0; i < childNodes.Length; i++)
				{
					//Resets all children nodes if we don't execute.
					//(It's intentional, as it causes a child node to restart on decorator failure,
					//but if one is slow on ticking or action execution monitoring this causes big holes in the behavior.)
					childNodes[i].ResetAll();
				}
			}
			// else we don't need to reset, because taking a child to execution should reset it already

			CurrentlyExecuting = this;
			return success;
		}

		/// <summary>
		/// The reset is recursive: decorators, actions and all descendants are cleared, and the
		/// last-action flag is cleared.
		/// </summary>
		public void ResetAll()
		{
			for (int i = 0; i < decorators.Length; i++)
			{
				decorators[i].ResetDecorator();
			}
			for (int i = 0; i < actions.Length; i++)
			{
				actions[i].ResetAction();
			}
			for (int i = 0; i < childNodes.Length; i++)
			{
				childNodes[i].ResetAll();
			}
			executingLastAction = false;
		}
	}
}
