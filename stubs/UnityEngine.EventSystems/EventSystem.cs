// Stands in for the Unity engine's UnityEngine.EventSystems.EventSystem and input modules: the
// event system keeps the selected GameObject (sending deselect to the old one and select to the
// new one) and lets its active input module process each frame. There is no pointer raycasting.
// Written for this project.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        internal static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        [SerializeField] GameObject m_FirstSelected;
        [SerializeField] bool m_sendNavigationEvents = true;

        [NonSerialized] GameObject m_CurrentSelected;
        [NonSerialized] bool m_SelectionGuard;
        [NonSerialized] BaseEventData m_DummyData;
        [NonSerialized] BaseInputModule m_CurrentInputModule;
        [NonSerialized] List<BaseInputModule> m_SystemInputModules = new List<BaseInputModule>();

        protected EventSystem() { }

        /// <summary>The first enabled event system; setting one moves it to the front.</summary>
        public static EventSystem current
        {
            get { return s_EventSystems.Count > 0 ? s_EventSystems[0] : null; }
            set
            {
                UIState.Ensure();
                int index = s_EventSystems.IndexOf(value);
                if (index > 0)
                {
                    s_EventSystems.RemoveAt(index);
                    s_EventSystems.Insert(0, value);
                }
                else if (index < 0 && value != null)
                {
                    s_EventSystems.Insert(0, value);
                }
            }
        }

        public bool sendNavigationEvents
        {
            get { return m_sendNavigationEvents; }
            set { m_sendNavigationEvents = value; }
        }

        public GameObject firstSelectedGameObject
        {
            get { return m_FirstSelected; }
            set { m_FirstSelected = value; }
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        BaseEventData baseEventDataCache => m_DummyData ?? (m_DummyData = new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, baseEventDataCache);

        /// <summary>
        /// Sends OnDeselect to the handlers on the old selection, makes the new one current, then
        /// sends it OnSelect. Selecting from inside a select or deselect handler is refused.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (ReferenceEquals(selected, m_CurrentSelected) || (selected == null && m_CurrentSelected == null))
                    return;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        /// <summary>Finds the enabled input modules on this object.</summary>
        public void UpdateModules()
        {
            GetComponents(m_SystemInputModules);
            for (int i = m_SystemInputModules.Count - 1; i >= 0; i--)
                if (!m_SystemInputModules[i].IsActive()) m_SystemInputModules.RemoveAt(i);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UIState.Ensure();
            if (!s_EventSystems.Contains(this)) s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            if (m_CurrentInputModule != null)
            {
                m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = null;
            }
            s_EventSystems.Remove(this);
            base.OnDisable();
        }

        void ChangeEventModule(BaseInputModule module)
        {
            if (m_CurrentInputModule == module) return;
            if (m_CurrentInputModule != null) m_CurrentInputModule.DeactivateModule();
            if (module != null) module.ActivateModule();
            m_CurrentInputModule = module;
        }

        protected virtual void Update()
        {
            if (current != this) return;
            UpdateModules();
            foreach (var module in m_SystemInputModules.ToArray())
                if (module != null) module.UpdateModule();

            BaseInputModule chosen = null;
            foreach (var module in m_SystemInputModules)
            {
                if (module != null && module.IsModuleSupported() && module.ShouldActivateModule())
                {
                    chosen = module;
                    break;
                }
            }
            ChangeEventModule(chosen);
            if (m_CurrentInputModule != null) m_CurrentInputModule.Process();
        }

        public override string ToString() => "<b>Selected:</b>" + currentSelectedGameObject;
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        [NonSerialized] EventSystem m_EventSystem;
        [NonSerialized] BaseEventData m_BaseEventData;

        protected EventSystem eventSystem => m_EventSystem;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_EventSystem = GetComponent<EventSystem>();
            if (m_EventSystem != null) m_EventSystem.UpdateModules();
        }

        protected override void OnDisable()
        {
            if (m_EventSystem != null) m_EventSystem.UpdateModules();
            base.OnDisable();
        }

        public abstract void Process();

        public virtual bool IsModuleSupported() => true;

        public virtual bool ShouldActivateModule() => enabled && gameObject.activeInHierarchy;

        public virtual void ActivateModule() { }

        public virtual void DeactivateModule() { }

        public virtual void UpdateModule() { }

        protected virtual BaseEventData GetBaseEventData()
        {
            if (m_BaseEventData == null) m_BaseEventData = new BaseEventData(eventSystem);
            m_BaseEventData.Reset();
            return m_BaseEventData;
        }
    }

    /// <summary>
    /// The usual input module. There is no keyboard or pad behind it here: when it becomes active it
    /// selects the event system's first selected object, and each frame it sends OnUpdateSelected to
    /// the selection. Menus are driven through ExecuteEvents (move, submit, cancel).
    /// </summary>
    public class StandaloneInputModule : BaseInputModule
    {
        protected StandaloneInputModule() { }

        public override void ActivateModule()
        {
            base.ActivateModule();
            if (eventSystem == null) return;
            var toSelect = eventSystem.currentSelectedGameObject;
            if (toSelect == null) toSelect = eventSystem.firstSelectedGameObject;
            eventSystem.SetSelectedGameObject(toSelect, GetBaseEventData());
        }

        public override void Process()
        {
            if (eventSystem == null || eventSystem.currentSelectedGameObject == null) return;
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, GetBaseEventData(), ExecuteEvents.updateSelectedHandler);
        }
    }
}
