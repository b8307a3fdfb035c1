/*
 * Pooled effect that ends on its own. Play clears and starts the particle system and VFX graph,
 * then starts a timer coroutine. If _duration is above 0, the timer waits that long and raises
 * OnExpired; it then waits lifetime and disposes. Dispose deactivates the object, raises
 * OnDisposed and returns it to S_VFXManager; being inactive is what marks it available. Stop ends
 * the effect at once, and SetLifetime restarts the timer. For example, _duration 2 and lifetime 1
 * raise OnExpired at 2 s and dispose at 3 s.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.VFX;

namespace CyroRia.VFX
{
    public class S_VFX_TimedEffect : MonoBehaviour, IPoolableVFX
    {
        [SerializeField] protected VFXEffect type;
        [SerializeField] protected ParticleSystem system;
        [SerializeField] protected VisualEffect _effect;
        [SerializeField] [Min(0.01f)] protected float lifetime = 1f;
        public UnityEvent OnDisposed;
        public UnityEvent OnExpired;
        public UnityEvent OnSoundPlay;
        
        /// <summary>
        /// Changed only by SetDuration or subclasses, so a pooled instance keeps its last value
        /// across plays.
        /// </summary>
        protected float _duration = 0f;

        private Coroutine _runningC;
        
        public VisualEffect Effect => _effect;

        
        public virtual void Init()
        {
            if (system != null)
            {
                system.Clear();
            }

            gameObject.SetActive(false);
            OnDisposed = new UnityEvent();
            OnExpired = new UnityEvent();
        }


        /// <summary>
        /// While active, the whole timer restarts, including the _duration phase. While inactive,
        /// OnExpired fires and the effect disposes at once.
        /// </summary>
        public void SetLifetime(float newLifetime)
        {
            lifetime = newLifetime;

            if (_runningC != null)
            {
                StopCoroutine(_runningC);
            }
            
            if (gameObject.activeSelf)
            {
                _runningC = StartCoroutine(DelayedTurnOff());
            }
            else
            {
                OnExpired.Invoke();
                _runningC = null;
                OnEnded();
            }
        }
        
        
        public void SetAllied(bool allied)
        {
            if (_effect != null && _effect.HasBool("Allied"))
            {
                _effect.SetBool("Allied", allied);
            }
        }


        public virtual void Play()
        {
            // OnExpired is replaced on every Play, so its listeners must be added after Play.
            OnExpired = new UnityEvent();
            if (system != null)
            {
                system.Clear();
            }

            gameObject.SetActive(true);
            if (system != null)
            {
                system.Play();
            }

            if (_effect != null)
            {
                _effect.Play();
            }

            if (_runningC != null)
            {
                StopCoroutine(_runningC);
            }

            // The inspector enforces at least 0.01, but SetLifetime can set 0 or less. Then no
            // timer runs, and the effect stays until Stop.
            if (lifetime > 0)
            {
                _runningC = StartCoroutine(DelayedTurnOff());
            }
            
            OnSoundPlay.Invoke();
        }


        /// <summary>
        /// Cancels the timer first, so the timer cannot end the effect a second time; OnExpired is
        /// not raised.
        /// </summary>
        public void Stop()
        {
            if (_runningC != null)
            {
                StopCoroutine(_runningC);
            }
            
            if (system != null)
            {
                system.Stop();
                system.Clear();
            }

            if (_effect != null)
            {
                _effect.Stop();
            }

            OnEnded();
        }
        

        IEnumerator DelayedTurnOff()
        {
            if (_duration > 0)
            {
                yield return new WaitForSeconds(_duration);
                OnExpired.Invoke();
            }
            
            yield return new WaitForSeconds(lifetime);
            
            _runningC = null;
            OnEnded();
        }


        public void OnEnded()
        {
            Dispose();
        }
        
        
        public virtual void Dispose()
        {
            // Deactivating also stops any coroutines still running on this object.
            gameObject.SetActive(false);
            OnDisposed.Invoke();
            S_VFXManager.Dispose(this);
        }


        public virtual void Play(Direction desiredDirection, bool allied)
        {
            Play();
        }
        
        /// <summary>
        /// Sets the graph's AOE to the radius when it is exposed; allied is ignored here.
        /// </summary>
        public virtual void Play(float radius, bool allied)
        {
            if (_effect != null)
            {
                if (_effect.HasFloat("AOE"))
                {
                    _effect.SetFloat("AOE", radius);
                }
            }
            
            Play();
        }
        
        
        /// <summary>
        /// Sets both the graph's Duration and the _duration wait. Call it before Play, because the
        /// timer checks _duration when it starts.
        /// </summary>
        public void SetDuration(float duration)
        {
            if (_effect != null)
            {
                if (_effect.HasFloat("Duration"))
                {
                    _effect.SetFloat("Duration", duration);
                }
            }
            
            _duration = duration;
        }


        public bool Available => !gameObject.activeSelf;
        public VFXEffect EffectType => type;
        public Transform Transform => transform;
        UnityEvent IPoolableVFX.OnDisposed => OnDisposed;
    }
}
