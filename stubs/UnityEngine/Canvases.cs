// Stands in for the Unity engine's UI canvas components (Canvas, CanvasGroup, CanvasRenderer):
// plain components that keep their settings; Canvas.ForceUpdateCanvases raises
// Canvas.willRenderCanvases, where layout work may listen (its listeners outlive EngineHost.Reset,
// as other stand-ins register there once). Nothing is drawn. Written for this project.
using System;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();

        public static event WillRenderCanvases willRenderCanvases;

        /// <summary>Brings every canvas up to date now (raises willRenderCanvases).</summary>
        public static void ForceUpdateCanvases() => willRenderCanvases?.Invoke();
    }

    public sealed class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;

        /// <summary>Opacity of everything under the group, from 0 to 1.</summary>
        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }

        public bool interactable { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        Color m_Color = Color.white;

        public void SetColor(Color color) => m_Color = color;
        public Color GetColor() => m_Color;
        public void SetAlpha(float alpha) => m_Color.a = alpha;
    }
}
