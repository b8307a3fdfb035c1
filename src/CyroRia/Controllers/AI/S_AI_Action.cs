/*
 * Base class for one AI action that an enemy controller runs, built from an action description. It
 * keeps a small state cycle: a new or reset action is Idle, so Ready is true; StartAction moves it
 * to Executing; Tick is the per-frame hook that subclasses override to do the work; Complete
 * reports Done. Nothing in this base class sets Done, so Complete only turns true once a subclass
 * sets it.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

namespace CyroRia.Controllers.AI
{
    public class S_AI_Action
    {
        protected AIActionType type;

        //Current execution state
        protected AIActionState state;

        //Enemy that is executing decisions
        protected S_EnemyController controller;

        public UnityEvent OnComplete;

        public S_AI_Action(S_BehaviorAction actionDescription, S_EnemyController controller)
        {
            type = actionDescription.ActionType;
            state = AIActionState.Idle;

            this.controller = controller;

            OnComplete = new UnityEvent();
        }

        public virtual void ResetAction()
        {
            state = AIActionState.Idle;
        }

        public AIActionState CurrentState
        {
            get { return state; }
        }

        /// <summary>
        /// Complete, Executing and Ready each test a single value of state, so at most one of the
        /// three is true at a time unless a subclass overrides them.
        /// </summary>
        public virtual bool Complete
        {
            get { return state == AIActionState.Done; }
        }

        public virtual bool Executing
        {
            get { return state == AIActionState.Executing; }
        }

        public virtual bool Ready
        {
            get { return state == AIActionState.Idle; }
        }

        public virtual void StartAction()
        {
            state = AIActionState.Executing;
        }

        public virtual void Tick(float deltaTime)
        {

        }
    }
}
