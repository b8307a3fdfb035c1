// Stand-in for FMOD's Unity integration (FMODUnity): records the events the game creates, no sound.
using System;
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public string Path;

        public bool IsNull => string.IsNullOrEmpty(Path);
    }

    // What the game did with one event: the read-back for tests (RuntimeManager.Events).
    public sealed class StandInEvent
    {
        public string Path;
        public PLAYBACK_STATE State = PLAYBACK_STATE.STOPPED;
        public readonly Dictionary<string, float> Parameters = new Dictionary<string, float>();
        public bool Released;
        public bool OneShot;
        public int Starts;
        public Transform AttachedTo;
        public Vector3 Position;
    }

    public static class RuntimeManager
    {
        // Every event created or played as a one-shot, in order.
        public static readonly List<StandInEvent> Events = new List<StandInEvent>();

        public static FMOD.Studio.System StudioSystem => default;

        public static EventInstance CreateInstance(EventReference eventReference) => CreateInstance(eventReference.Path);

        internal static EventInstance CreateInstance(string path)
        {
            // Any path, even null, empty or unknown, gives a live instance here, unlike FMODUnity,
            // which throws EventNotFoundException for an event no bank defines.
            var rec = new StandInEvent { Path = path ?? "" };
            Events.Add(rec);
            return new EventInstance(rec);
        }

        public static void PlayOneShot(EventReference eventReference, Vector3 position = default) => PlayOneShot(eventReference.Path, position);

        public static void PlayOneShot(string path, Vector3 position = default)
        {
            EventInstance instance = CreateInstance(path);
            instance.rec.OneShot = true;
            instance.rec.Position = position;
            instance.start();
            instance.release();
        }

        public static void PlayOneShotAttached(EventReference eventReference, GameObject gameObject)
        {
            EventInstance instance = CreateInstance(eventReference.Path);
            instance.rec.OneShot = true;
            AttachInstanceToGameObject(instance, gameObject != null ? gameObject.transform : null);
            instance.start();
            instance.release();
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, bool nonRigidbodyVelocity = false)
        {
            // This only records the transform, while FMODUnity also sets the instance's 3D
            // attributes and keeps them following the transform.
            if (instance.isValid()) instance.rec.AttachedTo = transform;
        }

        /// <summary>
        /// Any path gives a handle here, while FMODUnity's GetBus and GetVCA throw for a path no
        /// bank defines.
        /// </summary>
        public static Bus GetBus(string path) => new Bus { path = path ?? "" };

        public static VCA GetVCA(string path) => new VCA { path = path ?? "" };
    }

    // When an emitter starts its event by itself.
    public enum EmitterGameEvent { None, ObjectStart }

    public class StudioEventEmitter : MonoBehaviour
    {
        public EventReference EventReference;
        public EmitterGameEvent PlayEvent;

        EventInstance instance;
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        void Start()
        {
            if (PlayEvent == EmitterGameEvent.ObjectStart) Play();
        }

        // An emitter without an event plays nothing.
        public void Play()
        {
            if (EventReference.IsNull) return;
            if (!instance.isValid()) instance = RuntimeManager.CreateInstance(EventReference);
            foreach (var p in parameters) instance.setParameterByName(p.Key, p.Value);
            RuntimeManager.AttachInstanceToGameObject(instance, transform);
            instance.start();
        }

        public void SetParameter(string name, float value, bool ignoreseekspeed = false)
        {
            parameters[name] = value;
            instance.setParameterByName(name, value, ignoreseekspeed);
        }
    }
}
