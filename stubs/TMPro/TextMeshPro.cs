// Stands in for TextMesh Pro (TMPro): TMP_Text and TextMeshProUGUI keep their text and, as UI
// graphics, their color; nothing is drawn. Written for this project.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                if (m_text == value) return;
                m_text = value ?? string.Empty;
                SetVerticesDirty();
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
        protected TextMeshProUGUI() { }
    }
}
