// Stand-in for the FMOD Studio Unity integration: plays nothing, logs each sound.
using System.Globalization;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_INVALID_HANDLE
    }
}

namespace FMOD.Studio
{
    public delegate RESULT EVENT_CALLBACK(EVENT_CALLBACK_TYPE type, System.IntPtr eventInstance, System.IntPtr parameters);

    [System.Flags]
    public enum EVENT_CALLBACK_TYPE : uint
    {
        TIMELINE_MARKER = 0x00000800,
        TIMELINE_BEAT = 0x00001000,
        ALL = 0xFFFFFFFF
    }

    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE
    }

    public struct TIMELINE_MARKER_PROPERTIES
    {
        public string name;
    }

    public struct TIMELINE_BEAT_PROPERTIES
    {
    }

    /// <summary>
    /// A handle to an event. The default value (not created yet) is safe to use: every call
    /// returns ERR_INVALID_HANDLE and does nothing, as in FMOD.
    /// </summary>
    public struct EventInstance
    {
        private readonly string path;

        internal EventInstance(string path)
        {
            this.path = path;
        }

        public RESULT setCallback(EVENT_CALLBACK callback, EVENT_CALLBACK_TYPE callbackmask = EVENT_CALLBACK_TYPE.ALL)
        {
            // Nothing plays, so no timeline marker or beat is ever reached.
            return path == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT start()
        {
            return Log("start " + path);
        }

        public RESULT stop(STOP_MODE mode)
        {
            return Log("stop " + path);
        }

        public RESULT setVolume(float volume)
        {
            return Log("volume " + path + " " + volume.ToString(CultureInfo.InvariantCulture));
        }

        public RESULT setParameterValue(string name, float value)
        {
            return Log("parameter " + path + " " + name + " " + value.ToString(CultureInfo.InvariantCulture));
        }

        private RESULT Log(string text)
        {
            if (path == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            UnityEngine.Debug.Log("FMOD: " + text);
            return RESULT.OK;
        }
    }
}

namespace FMODUnity
{
    public static class RuntimeManager
    {
        /// <summary>
        /// Any path, even null or one that names no event, gives a handle that logs and returns OK,
        /// whereas FMOD's RuntimeManager throws for an event it cannot find.
        /// </summary>
        public static FMOD.Studio.EventInstance CreateInstance(string path)
        {
            return new FMOD.Studio.EventInstance(path ?? "");
        }

        public static void PlayOneShot(string path, UnityEngine.Vector3 position = new UnityEngine.Vector3())
        {
            UnityEngine.Debug.Log("FMOD: play " + path);
        }

        public static void PauseAllEvents(bool paused)
        {
            UnityEngine.Debug.Log("FMOD: pause " + (paused ? "on" : "off"));
        }
    }
}
