// Stands in for the Unity engine's UI canvas components (Canvas, CanvasGroup, CanvasRenderer):
// plain components that keep their settings; Canvas.ForceUpdateCanvases raises
// Canvas.willRenderCanvases, where layout work may listen (its listeners outlive EngineHost.Reset,
// as other stand-ins register there once). Nothing is drawn. Written for this project.
using System;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();

        public static event WillRenderCanvases willRenderCanvases;

        /// <summary>Brings every canvas up to date now (raises willRenderCanvases).</summary>
        public static void ForceUpdateCanvases() => willRenderCanvases?.Invoke();

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;

        /// <summary>No canvas above this one in the hierarchy.</summary>
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>(true) == null;

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }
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
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        Color m_Color = Color.white;

        public bool cull { get; set; }
        public bool cullTransparentMesh { get; set; }

        public void SetColor(Color color) => m_Color = color;
        public Color GetColor() => m_Color;
        public void SetAlpha(float alpha) => m_Color.a = alpha;
        public float GetAlpha() => m_Color.a;

        /// <summary>Drops what was to be drawn (nothing is drawn here).</summary>
        public void Clear() { }
    }
}
