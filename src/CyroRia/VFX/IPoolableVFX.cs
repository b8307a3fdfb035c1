/*
 * Contract for a reusable visual effect. It is initialized, played with an optional direction or
 * radius and side, stopped or ended, and disposed, and it reports its effect type, availability
 * and transform.
 */
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.VFX
{
    public interface IPoolableVFX
    {
        void Init();
        void Play();
        void Stop();
        void Play(Direction desiredDirection, bool allied);
        void Play(float radius, bool allied);

        void OnEnded();
        void Dispose();

        UnityEvent OnDisposed { get; }
        VFXEffect EffectType { get; }
        bool Available { get; }
        Transform Transform { get; }
    }
}
