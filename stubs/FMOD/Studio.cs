// Stands in for FMOD Studio's low-level C# API (namespaces FMOD and FMOD.Studio): event
// instances keep their parameters, volume, pause, 3D attributes and playing state; buses keep
// their volume; nothing is heard. EngineHost.Reset drops every instance and bus. Written
// for this project.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_INVALID_HANDLE,
        ERR_INVALID_PARAM,
        ERR_EVENT_NOTFOUND,
    }

    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
        public VECTOR velocity;
        public VECTOR forward;
        public VECTOR up;
    }
}

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE,
    }

    public enum PLAYBACK_STATE
    {
        PLAYING,
        SUSTAINING,
        STOPPED,
        STARTING,
        STOPPING,
    }

    /// <summary>A created event instance. A default one is not valid.</summary>
    public struct EventInstance
    {
        // Not copied when an object is cloned: the engine does not serialize handles.
        [NonSerialized]
        internal AudioState.Instance handle;

        internal EventInstance(AudioState.Instance handle)
        {
            this.handle = handle;
        }

        internal AudioState.Instance Data => handle != null && handle.alive ? handle : null;

        public bool isValid() => Data != null;

        public bool hasHandle() => handle != null;

        public void clearHandle() => handle = null;

        public RESULT start()
        {
            var d = Data;
            if (d == null) return RESULT.ERR_INVALID_HANDLE;
            d.state = PLAYBACK_STATE.PLAYING;
            AudioState.RecordPlayed(d.path);
            return RESULT.OK;
        }

        /// <summary>Both modes stop at once: there is no fade to wait for.</summary>
        public RESULT stop(STOP_MODE mode)
        {
            var d = Data;
            if (d == null) return RESULT.ERR_INVALID_HANDLE;
            d.state = PLAYBACK_STATE.STOPPED;
            if (d.released) AudioState.DestroyInstance(d);
            return RESULT.OK;
        }

        /// <summary>A stopped instance goes at once; a playing one when it is stopped.</summary>
        public RESULT release()
        {
            var d = Data;
            if (d == null) return RESULT.ERR_INVALID_HANDLE;
            d.released = true;
            if (d.state == PLAYBACK_STATE.STOPPED) AudioState.DestroyInstance(d);
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            var d = Data;
            state = d != null ? d.state : PLAYBACK_STATE.STOPPED;
            return d != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            var d = Data;
            if (d == null) return RESULT.ERR_INVALID_HANDLE;
            if (string.IsNullOrEmpty(name)) return RESULT.ERR_INVALID_PARAM;
            d.parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT getParameterByName(string name, out float value)
        {
            return getParameterByName(name, out value, out float finalvalue);
        }

        /// <summary>A parameter never set reads 0.</summary>
        public RESULT getParameterByName(string name, out float value, out float finalvalue)
        {
            value = finalvalue = 0f;
            var d = Data;
            if (d == null) return RESULT.ERR_INVALID_HANDLE;
            if (name != null && d.parameters.TryGetValue(name, out float v)) value = finalvalue = v;
            return RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            var d = Data;
            if (d == null) return RESULT.ERR_INVALID_HANDLE;
            d.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            var d = Data;
            volume = d != null ? d.volume : 0f;
            return d != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setPaused(bool paused)
        {
            var d = Data;
            if (d == null) return RESULT.ERR_INVALID_HANDLE;
            d.paused = paused;
            return RESULT.OK;
        }

        public RESULT getPaused(out bool paused)
        {
            var d = Data;
            paused = d != null && d.paused;
            return d != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            var d = Data;
            if (d == null) return RESULT.ERR_INVALID_HANDLE;
            d.attributes = attributes;
            return RESULT.OK;
        }

        public RESULT get3DAttributes(out ATTRIBUTES_3D attributes)
        {
            var d = Data;
            attributes = d != null ? d.attributes : default;
            return d != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getDescription(out EventDescription description)
        {
            var d = Data;
            description = d != null ? new EventDescription(d.path) : default;
            return d != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }

    /// <summary>An event by its path ("event:/..."): any such path names an event here.</summary>
    public struct EventDescription
    {
        [NonSerialized]
        internal string path;

        internal EventDescription(string path)
        {
            this.path = path;
        }

        public bool isValid() => path != null;

        public RESULT getPath(out string path)
        {
            path = this.path;
            return this.path != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT createInstance(out EventInstance instance)
        {
            instance = default;
            if (path == null) return RESULT.ERR_INVALID_HANDLE;
            instance = AudioState.CreateInstance(path);
            return RESULT.OK;
        }
    }

    /// <summary>A mixer bus by its path ("bus:/", "bus:/Music", ...); its volume starts at 1.</summary>
    public struct Bus
    {
        [NonSerialized]
        internal string path;

        internal Bus(string path)
        {
            this.path = path;
        }

        public bool isValid() => path != null;

        public RESULT getPath(out string path)
        {
            path = this.path;
            return this.path != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setVolume(float volume)
        {
            if (path == null) return RESULT.ERR_INVALID_HANDLE;
            AudioState.Bus(path).volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            volume = path != null ? AudioState.Bus(path).volume : 0f;
            return path != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getVolume(out float volume, out float finalvolume)
        {
            var r = getVolume(out volume);
            finalvolume = volume;
            return r;
        }

        public RESULT setPaused(bool paused)
        {
            if (path == null) return RESULT.ERR_INVALID_HANDLE;
            AudioState.Bus(path).paused = paused;
            return RESULT.OK;
        }

        public RESULT getPaused(out bool paused)
        {
            paused = path != null && AudioState.Bus(path).paused;
            return path != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setMute(bool mute)
        {
            if (path == null) return RESULT.ERR_INVALID_HANDLE;
            AudioState.Bus(path).mute = mute;
            return RESULT.OK;
        }

        public RESULT getMute(out bool mute)
        {
            mute = path != null && AudioState.Bus(path).mute;
            return path != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        /// <summary>
        /// Routing here goes by name: the master bus ("bus:/") holds every event, and a bus such as
        /// "bus:/Music" holds the events under the folder of the same name ("event:/music/...").
        /// </summary>
        public RESULT stopAllEvents(STOP_MODE mode)
        {
            if (path == null) return RESULT.ERR_INVALID_HANDLE;
            foreach (var d in AudioState.s_Instances.ToArray())
                if (AudioState.IsRoutedTo(d.path, path)) new EventInstance(d).stop(mode);
            return RESULT.OK;
        }
    }

    /// <summary>The audio stand-in's tables (not an FMOD API). EngineHost.Reset clears them.</summary>
    internal static class AudioState
    {
        internal sealed class Instance
        {
            public bool alive = true;
            public string path;
            public PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
            public bool released;
            public bool paused;
            public float volume = 1f;
            public ATTRIBUTES_3D attributes;
            public Transform attachedTo;
            public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        }

        internal sealed class BusData
        {
            public float volume = 1f;
            public bool paused;
            public bool mute;
        }

        internal static readonly List<Instance> s_Instances = new List<Instance>();
        internal static readonly Dictionary<string, BusData> s_Buses = new Dictionary<string, BusData>();
        internal static readonly List<string> s_Played = new List<string>();

        static AudioState()
        {
            EngineHost.s_UpdateHooks.Add(FollowAttached);
            EngineHost.s_ResetHooks.Add(Clear);
        }

        static void Clear()
        {
            foreach (var d in s_Instances) d.alive = false;
            s_Instances.Clear();
            s_Buses.Clear();
            s_Played.Clear();
        }

        internal static EventInstance CreateInstance(string path)
        {
            var d = new Instance { path = path };
            s_Instances.Add(d);
            return new EventInstance(d);
        }

        internal static void DestroyInstance(Instance d)
        {
            d.alive = false;
            s_Instances.Remove(d);
        }

        /// <summary>Keeps the most recent PlayedLimit paths, so a long run does not grow without end.</summary>
        internal const int PlayedLimit = 4096;

        internal static void RecordPlayed(string path)
        {
            if (s_Played.Count >= PlayedLimit) s_Played.RemoveRange(0, s_Played.Count - PlayedLimit + 1);
            s_Played.Add(path);
        }

        internal static BusData Bus(string path)
        {
            if (!s_Buses.TryGetValue(path, out var b))
            {
                b = new BusData();
                s_Buses[path] = b;
            }
            return b;
        }

        internal static bool IsRoutedTo(string eventPath, string busPath)
        {
            string bus = busPath.TrimEnd('/');
            int slash = bus.LastIndexOf('/');
            string name = slash >= 0 ? bus.Substring(slash + 1) : bus;
            if (name.Length == 0 || name == "bus:") return true;
            return eventPath.StartsWith("event:/" + name + "/", StringComparison.OrdinalIgnoreCase);
        }

        internal static ATTRIBUTES_3D To3DAttributes(Vector3 position)
        {
            return new ATTRIBUTES_3D
            {
                position = new VECTOR { x = position.x, y = position.y, z = position.z },
                forward = new VECTOR { z = 1f },
                up = new VECTOR { y = 1f },
            };
        }

        /// <summary>Attached instances follow their object; a destroyed object lets go of its sounds.</summary>
        static void FollowAttached()
        {
            foreach (var d in s_Instances)
            {
                if (ReferenceEquals(d.attachedTo, null)) continue;
                if (d.attachedTo == null) { d.attachedTo = null; continue; }
                d.attributes = To3DAttributes(d.attachedTo.position);
            }
        }
    }
}
