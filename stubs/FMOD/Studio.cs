// Stand-in for FMOD's Studio API (FMOD, FMOD.Studio): handles that keep state, no sound.
using System.Collections.Generic;
using FMODUnity;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE }
}

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }

    // A struct around a shared record, so copies of a handle see the same event.
    public struct EventInstance
    {
        internal StandInEvent rec;

        internal EventInstance(StandInEvent record) { rec = record; }

        // A released event stays usable until it has stopped, then the handle is dead.
        bool Live => rec != null && !(rec.Released && rec.State == PLAYBACK_STATE.STOPPED);

        public bool isValid() => Live;

        public RESULT start()
        {
            if (!Live) return RESULT.ERR_INVALID_HANDLE;
            rec.State = PLAYBACK_STATE.PLAYING;
            rec.Starts++;
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            if (!Live) return RESULT.ERR_INVALID_HANDLE;
            // Both modes stop at once here, while FMOD applies Studio commands on its next update
            // and lets an allowed fade-out pass through STOPPING.
            rec.State = PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        public RESULT release()
        {
            if (!Live) return RESULT.ERR_INVALID_HANDLE;
            rec.Released = true;
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = Live ? rec.State : PLAYBACK_STATE.STOPPED;
            return Live ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            if (!Live || name == null) return RESULT.ERR_INVALID_HANDLE;
            // Any name is accepted here, while FMOD returns an error for a parameter the event
            // does not define.
            rec.Parameters[name] = value;
            return RESULT.OK;
        }
    }

    // The Studio system: only its global parameters, which read back what was set.
    public struct System
    {
        internal static readonly Dictionary<string, float> globals = new Dictionary<string, float>();

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            if (name == null) return RESULT.ERR_INVALID_HANDLE;
            globals[name] = value;
            return RESULT.OK;
        }

        public RESULT getParameterByName(string name, out float value)
        {
            // A global never set reads 0 with an error here, while FMOD reads the default of any
            // global the banks define.
            value = 0f;
            return name != null && globals.TryGetValue(name, out value) ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }

    // Buses and VCAs keep their values per path: the same path gives the same state.
    public struct Bus
    {
        internal static readonly Dictionary<string, bool> paused = new Dictionary<string, bool>();
        internal string path;

        public RESULT setPaused(bool value)
        {
            if (path == null) return RESULT.ERR_INVALID_HANDLE;
            paused[path] = value;
            return RESULT.OK;
        }

        public RESULT getPaused(out bool value)
        {
            value = false;
            if (path == null) return RESULT.ERR_INVALID_HANDLE;
            paused.TryGetValue(path, out value);
            return RESULT.OK;
        }
    }

    public struct VCA
    {
        internal static readonly Dictionary<string, float> volumes = new Dictionary<string, float>();
        internal string path;

        public RESULT setVolume(float volume)
        {
            if (path == null) return RESULT.ERR_INVALID_HANDLE;
            volumes[path] = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            volume = 1f;
            if (path == null) return RESULT.ERR_INVALID_HANDLE;
            if (volumes.TryGetValue(path, out float v)) volume = v;
            return RESULT.OK;
        }
    }
}
