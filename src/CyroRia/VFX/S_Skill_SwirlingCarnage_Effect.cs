/*
 * Pooled effect for one of several axes that swing out from their owner, circle it and come back,
 * striking each enemy at most once on the way out and once on the way back. Init spreads the axes
 * evenly by index, resets the flight state and shows the object. Update places the axe each frame
 * from two animation curves and stops it when the flight time is up. Stop hides and disables it at
 * once and returns it to the pool three seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using CyroRia.Characters;
using CyroRia.Combat;
using UnityEngine.Events;

using UnityEngine;
namespace CyroRia.VFX
{
    public class S_Skill_SwirlingCarnage_Effect : MonoBehaviour, IPoolableVFX
    {
        public VFXEffect Effect;
        [SerializeField] private ParticleSystem mainEffect;
        [SerializeField] private Renderer[] rends;
        [SerializeField] private AnimationCurve RadialSpeedOverLifetime;
        [SerializeField] private AnimationCurve RadiusOverLifetime;
        [SerializeField] private ParticleSystem impactSystem;
        [SerializeField] private Collider mainCollider;

        S_Damage _damage;
        S_Character _owner;
        float _movementSpeed;
        float _flyDuration;
        float _flightRadius;
        int _axeIndex;
        int _totalNumberOfAxes;

        float _lifetime;
        bool _pastMidpoint;

        public UnityEvent OnDisposed;
        List<S_Character> _alreadyHitCharacter;

        float _currentAngle;

        public VFXEffect EffectType => Effect;

        /// <summary>
        /// Inactive objects count as free for reuse by the pool.
        /// </summary>
        public bool Available => !this.gameObject.activeSelf;

        UnityEvent IPoolableVFX.OnDisposed { get => OnDisposed;  }

        SkillType _ownerSkill;

        public Transform Transform => this.transform;

        public void Init(S_Damage damage, S_Character owner, float movementSpeed, float aoe, float duration, int index, int maxNumberOfProjectiles, SkillType ownerSkill)
        {
            _damage = damage;
            _owner = owner;
            _movementSpeed = movementSpeed;
            _flightRadius = aoe;
            _flyDuration = duration;
            _axeIndex = index;
            _totalNumberOfAxes = maxNumberOfProjectiles;
            _ownerSkill = ownerSkill;

            this.transform.position = owner.transform.position + Vector3.up;

            _lifetime = 0;
            _currentAngle = 0;
            _pastMidpoint = false;

            // A fresh list for each use, so hits from a previous flight are forgotten.
            this._alreadyHitCharacter = new List<S_Character>();

            foreach (Renderer r in rends) r.enabled = true;
            mainCollider.enabled = true;

            this.mainEffect.Play();

            this.gameObject.SetActive(true); 
        }

        public void Init()
        {
            this.gameObject.SetActive(false);

            this.OnDisposed = new UnityEvent();
        }

        public void Dispose()
        {
            this.gameObject.SetActive(false);
            S_VFXManager.Dispose(this);
        }

        public void OnEnded()
        {
        }

        /// <summary>
        /// Playback starts in Init, which is why the Play overloads do nothing.
        /// </summary>
        public void Play()
        {

        }

        public void Play(Direction desiredDirection, bool allied)
        {

        }

        public void Play(float radius, bool allied)
        {

        }

        public void Stop()
        {
            foreach (Renderer r in rends) r.enabled = false;
            mainEffect.Stop();
            mainCollider.enabled = false;

            this.StartCoroutine(DelayedTurnOffIE());
        }

        System.Collections.IEnumerator DelayedTurnOffIE()
        {
            yield return new WaitForSeconds(3);
            Dispose();
        }

        void Update()
        {
            // Stop disables the renderers, so checking the first one keeps Stop from running twice
            // and freezes the axe until disposal.
            if (!rends[0].enabled) return;

            // actualPosition rises from 0 to 1 over the first half of the flight and falls back to
            // 0 over the second half; for example, flyDuration 2 gives 0.5 at both 0.5 s and 1.5
            // s.
            var _inMidpoint = _lifetime < _flyDuration / 2;
            var actualPosition = 0f;
            if (_inMidpoint)
            {
                actualPosition = _lifetime / _flyDuration * 2;
            }
            else
            {
                if (!_pastMidpoint)
                {
                    _pastMidpoint = true;
                    // Clearing the list once at the midpoint lets the returning axe hit the same
                    // enemies again.
                    this._alreadyHitCharacter.Clear();
                }

                actualPosition = (1 - _lifetime / _flyDuration) * 2;
            }

            // Axes start evenly spaced; for example, four axes with index 1 start at 90 degrees.
            Vector3 initialDirection = Quaternion.Euler(0, _axeIndex * (360f / _totalNumberOfAxes), 0) * Vector3.forward;
            float speed = _movementSpeed * RadialSpeedOverLifetime.Evaluate(actualPosition); // _movementSpeed is the X for the distance x radial speed chart
            float distance = _flightRadius * RadiusOverLifetime.Evaluate(actualPosition); // _flightRadius is the X for the distance x height/radius chart

            // The angle accumulates in degrees, and the centre is recomputed from the owner every
            // frame, so the ring follows the owner as it moves.
            _currentAngle += Time.deltaTime * speed;
            Vector3 currentPosition = _owner.transform.position + Quaternion.Euler(0, _currentAngle, 0) * initialDirection * distance + Vector3.up;

            this.transform.position = currentPosition;

            _lifetime += Time.deltaTime;

            if (_lifetime > _flyDuration)
            {
                Stop();
            }
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.isTrigger) return;

            var otherChr = other.GetComponent<S_Character>();
            if (otherChr != null && otherChr.Alive
                && otherChr.IsEnemyOf(_owner)
                && !_alreadyHitCharacter.Contains(otherChr))
            {
                _alreadyHitCharacter.Add(otherChr);

                // One impact system is shared, so each hit moves it to the latest victim's chest.
                impactSystem.transform.position = otherChr.Chest.position;
                impactSystem.Play();

                otherChr.TakeDamage(_damage);
            }
        }
    }
}
