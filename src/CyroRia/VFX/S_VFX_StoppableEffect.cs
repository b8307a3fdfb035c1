/*
 * Pooled effect that keeps playing until stopped. Init resets it and marks it available, and Play
 * activates it and starts its particle system and VFX graph. Stop halts emission, and turnOffDelay
 * seconds later the effect deactivates and returns to S_VFXManager through Dispose, which raises
 * OnDisposed. The available flag, not the object's active state, tells the pool whether the effect
 * is free.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.VFX;

namespace CyroRia.VFX
{
    public class S_VFX_StoppableEffect : MonoBehaviour, IPoolableVFX
    {
        [SerializeField] protected VFXEffect type;
        [SerializeField] protected ParticleSystem system;
        [SerializeField] protected VisualEffect effect;
        [SerializeField] protected float turnOffDelay = 3f;

        protected bool available;
        public UnityEvent OnDisposed;

        private Coroutine _disableCoroutine;

        
        #region Attribute Sets
        
        /// <summary>
        /// Pass-throughs to the VFX graph; effect must be assigned.
        /// </summary>
        public void SetFloat(string parameterName, float value)
        {
            effect.SetFloat(parameterName, value);
        }
        
        public float GetFloat(string parameterName)
        {
            return effect.GetFloat(parameterName);
        }
        
        #endregion

        
        #region Start & End
        
        public virtual void Init()
        {
            if (system != null)
            {
                system.Clear();
            }

            gameObject.SetActive(false);
            available = true;
            // A fresh UnityEvent drops any listeners left from earlier uses or set in the
            // inspector.
            OnDisposed = new UnityEvent();
        }


        public virtual void Play()
        {
            if (system != null)
            {
                system.Clear();
            }
            
            gameObject.SetActive(true);
            
            // Replaying during the turn-off delay cancels the pending shutdown, so the effect
            // keeps running.
            if (_disableCoroutine != null)
            {
                StopCoroutine(_disableCoroutine);
            }

            if (system != null)
            {
                system.Play();
            }

            if (effect != null)
            {
                effect.Play();
            }

            available = false;
        }


        public void Stop()
        {
            if (system != null)
            {
                system.Stop();
            }

            if (effect != null)
            {
                effect.Stop();
            }

            if (_disableCoroutine != null)
            {
                StopCoroutine(_disableCoroutine);
            }

            
            // Coroutines cannot start on an inactive object, so Stop on an inactive effect
            // schedules no turn-off and does not dispose it.
            if (gameObject.activeInHierarchy)
            {
                _disableCoroutine = StartCoroutine(DelayedTurnOff());
            }
        }


        IEnumerator DelayedTurnOff()
        {
            yield return new WaitForSeconds(turnOffDelay);
            
            _disableCoroutine = null;
            OnEnded();
        }


        public void OnEnded()
        {
            gameObject.SetActive(false);
            Dispose();
        }
        
        
        public void Dispose()
        {
            // The effect is marked available before OnDisposed is raised, so listeners already see
            // it as free.
            available = true;
            OnDisposed.Invoke();
            S_VFXManager.Dispose(this);
        }


        /// <summary>
        /// The interface overloads ignore direction, radius and allied.
        /// </summary>
        public virtual void Play(Direction desiredDirection, bool allied)
        {
            Play();
        }
        
        public virtual void Play(float radius, bool allied)
        {
            Play();
        }
        #endregion


        #region Interface

        public bool Available => available;
        public VFXEffect EffectType => type;
        public Transform Transform => transform;
        UnityEvent IPoolableVFX.OnDisposed => OnDisposed;
        #endregion
    }
}
