// Stands in for FMOD's Unity integration (namespace FMODUnity): RuntimeManager creates event
// instances, plays one-shots, attaches instances to objects and hands out buses over the FMOD
// stand-in; [EventRef] marks event-path fields. Nothing is heard. It also keeps a record the tests
// read: PlayedEvents (every one-shot and every started instance, by path), Instances and
// CountPlaying. Bus volumes are read with GetBus(path).getVolume. Written for this project.
using System;
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : PropertyAttribute
    {
    }

    public class EventNotFoundException : Exception
    {
        public EventNotFoundException(string path) : base("[FMOD] Event not found: " + path)
        {
        }
    }

    public class BusNotFoundException : Exception
    {
        public BusNotFoundException(string path) : base("[FMOD] Bus not found: " + path)
        {
        }
    }

    public static class RuntimeManager
    {
        public static bool IsInitialized => true;

        public static bool HaveAllBanksLoaded => true;

        /// <summary>Any "event:/..." path names an event; anything else is not found.</summary>
        public static EventDescription GetEventDescription(string path)
        {
            if (string.IsNullOrEmpty(path) || !path.StartsWith("event:/", StringComparison.Ordinal))
                throw new EventNotFoundException(path);
            return new EventDescription(path);
        }

        public static EventInstance CreateInstance(string path)
        {
            GetEventDescription(path).createInstance(out EventInstance instance);
            return instance;
        }

        public static void PlayOneShot(string path, Vector3 position = new Vector3())
        {
            GetEventDescription(path);
            AudioState.RecordPlayed(path);
        }

        public static void PlayOneShotAttached(string path, GameObject gameObject)
        {
            GetEventDescription(path);
            AudioState.RecordPlayed(path);
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform)
        {
            var d = instance.Data;
            if (d == null || transform == null) return;
            d.attachedTo = transform;
            d.attributes = AudioState.To3DAttributes(transform.position);
        }

        public static void AttachInstanceToGameObject(EventInstance instance, GameObject gameObject)
        {
            if (gameObject != null) AttachInstanceToGameObject(instance, gameObject.transform);
        }

        public static void DetachInstanceFromGameObject(EventInstance instance)
        {
            var d = instance.Data;
            if (d != null) d.attachedTo = null;
        }

        /// <summary>"bus:/" is the master bus; any "bus:/..." path names a bus.</summary>
        public static Bus GetBus(string path)
        {
            if (string.IsNullOrEmpty(path) || !path.StartsWith("bus:/", StringComparison.Ordinal))
                throw new BusNotFoundException(path);
            return new Bus(path);
        }

        // ---------------------------------------------------------------- the record (not FMOD API)

        /// <summary>The path of every one-shot played and every instance started, in order (the latest 4096).</summary>
        public static IReadOnlyList<string> PlayedEvents => AudioState.s_Played;

        public static void ClearPlayedEvents() => AudioState.s_Played.Clear();

        /// <summary>The instances that exist (created and not yet released and stopped).</summary>
        public static IReadOnlyList<EventInstance> Instances
        {
            get
            {
                var list = new List<EventInstance>();
                foreach (var d in AudioState.s_Instances) list.Add(new EventInstance(d));
                return list;
            }
        }

        /// <summary>How many instances of the event are playing now.</summary>
        public static int CountPlaying(string path)
        {
            int n = 0;
            foreach (var d in AudioState.s_Instances)
                if (d.path == path && d.state == PLAYBACK_STATE.PLAYING) n++;
            return n;
        }
    }

    public static class RuntimeUtils
    {
        public static ATTRIBUTES_3D To3DAttributes(this Vector3 pos) => AudioState.To3DAttributes(pos);

        public static ATTRIBUTES_3D To3DAttributes(this Transform transform) => AudioState.To3DAttributes(transform.position);

        public static ATTRIBUTES_3D To3DAttributes(this GameObject go) => AudioState.To3DAttributes(go.transform.position);
    }
}
