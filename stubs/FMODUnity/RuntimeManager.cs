// Stands in for FMOD's Unity integration (namespace FMODUnity): RuntimeManager creates event
// instances, plays one-shots, attaches instances to objects and hands out buses over the FMOD
// stand-in; [EventRef] marks event-path fields. Nothing is heard. Bus volumes are read with
// GetBus(path).getVolume. Written for this project.
using System;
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
        }

        public static void PlayOneShotAttached(string path, GameObject gameObject)
        {
            GetEventDescription(path);
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform)
        {
            var d = instance.Data;
            if (d == null || transform == null) return;
            d.attachedTo = transform;
            d.attributes = AudioState.To3DAttributes(transform.position);
        }

        /// <summary>"bus:/" is the master bus; any "bus:/..." path names a bus.</summary>
        public static Bus GetBus(string path)
        {
            if (string.IsNullOrEmpty(path) || !path.StartsWith("bus:/", StringComparison.Ordinal))
                throw new BusNotFoundException(path);
            return new Bus(path);
        }
    }

    public static class RuntimeUtils
    {
        public static ATTRIBUTES_3D To3DAttributes(this Vector3 pos) => AudioState.To3DAttributes(pos);
    }
}
