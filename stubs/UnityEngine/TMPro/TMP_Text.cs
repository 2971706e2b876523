// Stands in for TextMesh Pro (TMP_Text, TextMeshProUGUI, TextMeshPro): text, colour, alpha and font size are kept; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected float m_fontSize = 36f;

        public virtual string text {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }

        /// <summary>The alpha of color.</summary>
        public float alpha {
            get { return color.a; }
            set {
                Color c = color;
                c.a = value;
                color = c;
            }
        }
    }

    /// <summary>Text in a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>Text in the world (a mesh, not raycast as UI).</summary>
    public class TextMeshPro : TMP_Text { }
}
