// Stands in for FMOD Studio's low-level C# API (namespaces FMOD and FMOD.Studio): event
// instances keep their parameters, 3D attributes and playing state; buses keep their volume;
// nothing is heard. EngineHost.Reset drops every instance and bus. Written for this project.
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

        public RESULT start()
        {
            var d = Data;
            if (d == null) return RESULT.ERR_INVALID_HANDLE;
            d.state = PLAYBACK_STATE.PLAYING;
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

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            var d = Data;
            if (d == null) return RESULT.ERR_INVALID_HANDLE;
            if (string.IsNullOrEmpty(name)) return RESULT.ERR_INVALID_PARAM;
            d.parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            var d = Data;
            if (d == null) return RESULT.ERR_INVALID_HANDLE;
            d.attributes = attributes;
            return RESULT.OK;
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
            public ATTRIBUTES_3D attributes;
            public Transform attachedTo;
            public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        }

        internal sealed class BusData
        {
            public float volume = 1f;
        }

        internal static readonly List<Instance> s_Instances = new List<Instance>();
        internal static readonly Dictionary<string, BusData> s_Buses = new Dictionary<string, BusData>();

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

        internal static BusData Bus(string path)
        {
            if (!s_Buses.TryGetValue(path, out var b))
            {
                b = new BusData();
                s_Buses[path] = b;
            }
            return b;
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
