// Stands in for the Unity engine's UnityEngine.EventSystems handler interfaces and ExecuteEvents:
// an event is sent to every active and enabled component of a GameObject that implements the
// handler interface. Written for this project.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if (data is T t) return t;
            throw new System.ArgumentException($"Invalid type: {data?.GetType()} passed to event expecting {typeof(T)}");
        }

        public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler { get; } =
            (h, e) => h.OnUpdateSelected(e);

        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, e) => h.OnSelect(e);

        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, e) => h.OnDeselect(e);

        public static EventFunction<IMoveHandler> moveHandler { get; } =
            (h, e) => h.OnMove(ValidateEventData<AxisEventData>(e));

        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, e) => h.OnSubmit(e);

        // A component hears events only while it is active and enabled (plain components always).
        static bool ShouldSendTo<T>(Component c) where T : IEventSystemHandler
        {
            if (!(c is T)) return false;
            if (c is Behaviour b) return b.isActiveAndEnabled;
            return true;
        }

        static void GetEventList<T>(GameObject go, List<T> results) where T : IEventSystemHandler
        {
            results.Clear();
            if (go == null || !go.activeInHierarchy) return;
            foreach (var c in go.GetComponents<Component>())
                if (ShouldSendTo<T>(c)) results.Add((T)(object)c);
        }

        /// <summary>Calls functor on every handler of type T on target; true if there was one.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = new List<T>();
            GetEventList(target, handlers);
            foreach (var h in handlers)
            {
                // A handler may be switched off by an earlier one.
                if (h is Behaviour b && !b.isActiveAndEnabled) continue;
                try
                {
                    functor(h, eventData);
                }
                catch (System.Exception e)
                {
                    EngineHost.ReportException(e);
                }
            }
            return handlers.Count > 0;
        }
    }
}
