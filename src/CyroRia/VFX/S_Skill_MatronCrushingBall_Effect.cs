/*
 * Pooled effect for a ball that drops diagonally onto an impact point, then rolls forward,
 * damaging the player it touches. The parameterless Init runs once to give the object its own
 * material and park it inactive; the parameterised Init positions and arms it for each use.
 * FixedUpdate moves the ball, and Update fades it, spins the mesh and starts the shutdown when the
 * duration runs out. Stop hides it after one second and returns it to the pool three seconds
 * later.
 */
using CyroRia.Stats;
using CyroRia.Combat;
using CyroRia.Characters;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.VFX
{
    public class S_Skill_MatronCrushingBall_Effect : MonoBehaviour, IPoolableVFX
    {

        public UnityEvent OnDisposed;

        UnityEvent IPoolableVFX.OnDisposed => OnDisposed;

        [SerializeField] MeshRenderer ballRenderer;
        [SerializeField] Collider col;


        Material _matInst;

        S_Character _owner;
        S_DamageRange _damageOnCollision;

        float _opacity;
        const string OPACITY = "_Opacity";
        bool _fading;

        float _delay;
        float _duration;
        float _speed;

        Vector3 _impactLoc;
        Vector3 _forward;
        Vector3 _moveDir;
        Vector3 _right;

        public UnityEvent playFmod;

        public VFXEffect EffectType => VFXEffect.MatronCrushingBall;

        /// <summary>
        /// Inactive objects count as free for reuse by the pool.
        /// </summary>
        public bool Available => !this.gameObject.activeSelf;

        public void Init()
        {
            // The material copy lets opacity change per ball without altering the shared asset
            // material.
            this._matInst = new Material(this.ballRenderer.sharedMaterial);
            this.ballRenderer.sharedMaterial = this._matInst;

            this.gameObject.SetActive(false);
            this.OnDisposed = new UnityEvent();
        }

        public void Init(S_Character owner, S_DamageRange damageOnCollision, Vector3 position, Vector3 forward, float delay, float duration, float speed)
        {
            this._owner = owner;
            this._damageOnCollision = damageOnCollision;

            this.col.enabled = true;
            this.ballRenderer.enabled = true;

            this._fading = false;
            this._impactLoc = position;

            this._delay = delay;
            _duration = duration;
            _speed = speed;

            _forward = forward;
            // A horizontal axis at right angles to forward, used to spin the mesh in Update.
            _right = Vector3.Cross(Vector3.up, forward).normalized;
            // The start point lies delay * speed away along the normalised up-and-back diagonal,
            // so moving at speed reaches the impact point just as the delay ends. For example,
            // delay 1 and speed 6 with a flat unit forward starts about 4.24 units up and 4.24
            // units back.
            this.transform.position = position + (Vector3.up - forward).normalized * delay * speed;
            _moveDir = (_impactLoc - this.transform.position).normalized;

            this._opacity = 0;
            this._matInst.SetFloat(OPACITY, this._opacity);

            this.gameObject.SetActive(true);
        }

        public Transform Transform => this.transform;

        public void Dispose()
        {
            this.gameObject.SetActive(false);
            S_VFXManager.Dispose(this);
        }

        public void OnEnded()
        {
            
        }

        public void Play()
        {
        }

        public void Play(Direction desiredDirection, bool allied)
        {
            Play();
        }

        public void Play(float radius, bool allied)
        {
            Play();
        }

        public void Stop()
        {
            StartCoroutine(DelayedTurnOffIE());
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.isTrigger)
            {
                return;
            }

            // Only colliders tagged Player are damaged, and each new contact deals damage again
            // because no hit list is kept.
            if (!other.gameObject.CompareTag("Player"))
            {
                return;
            }

            var target = other.GetComponent<S_Character>();
            if (!target.Alive)
            {
                return;
            }

            var flags = DamageFlag.Skill | DamageFlag.Environment;
            var damage = new S_Damage(_owner, _damageOnCollision, 40f, this.transform.position, false, flags, SkillType.MatronCrushingBall);

            target.TakeDamage(damage);
        }

        System.Collections.IEnumerator DelayedTurnOffIE()
        {
            yield return new WaitForSeconds(1);
            this.col.enabled = false;
            this.ballRenderer.enabled = false;
            yield return new WaitForSeconds(3);
            Dispose();
        }

        void FixedUpdate()
        {
            // When the delay ends, the ball switches from its descent direction to the given
            // forward direction at the same speed.
            if (_delay > 0)
            {
                _delay -= Time.fixedDeltaTime;
                if (_delay <= 0)
                {
                    _moveDir = _forward;
                }
            }

            transform.Translate(_moveDir * _speed * Time.fixedDeltaTime, Space.World);
        }

        void Update()
        {
            // Opacity changes by one unit per second, so a full fade takes the same one second
            // that DelayedTurnOffIE waits before hiding the renderer.
            if (_fading)
            {
                _opacity -= Time.deltaTime;
                if (_opacity < 0)
                {
                    _opacity = 0;
                }
            }
            else
            {
                _opacity += Time.deltaTime;

                if (_opacity > 1)
                {
                    _opacity = 1;
                }
            }

            _matInst.SetFloat(OPACITY, _opacity);

            // A duration of zero or less skips this check, so the ball then ends only when Stop is
            // called.
            if (!_fading && _duration > 0)
            {
                _duration -= Time.deltaTime;
                if (_duration <= 0)
                {
                    _fading = true;
                    Stop();
                }
            }

            ballRenderer.transform.Rotate(_right, 360 * 2 * Time.deltaTime);

        }
    }
}
