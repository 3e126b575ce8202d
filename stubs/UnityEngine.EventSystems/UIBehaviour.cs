// Stands in for the Unity engine's UnityEngine.EventSystems.UIBehaviour: the base of the UI
// components, with the script messages as protected virtuals that subclasses override.
// Written for this project.

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected UIBehaviour() { }

        protected virtual void Awake() { }

        protected virtual void OnEnable() { }

        protected virtual void Start() { }

        protected virtual void OnDisable() { }

        protected virtual void OnDestroy() { }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    /// <summary>
    /// The static state the UI stand-ins keep (event systems, selectables): EngineHost.Reset clears it.
    /// </summary>
    internal static class UIState
    {
        static bool s_Registered;

        internal static void Ensure()
        {
            if (s_Registered) return;
            s_Registered = true;
            EngineHost.s_ResetHooks.Add(() =>
            {
                EventSystem.s_EventSystems.Clear();
                UI.Selectable.s_Selectables.Clear();
            });
        }
    }
}
