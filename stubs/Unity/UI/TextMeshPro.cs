// Stand-in for TextMesh Pro (namespace TMPro): a UI text component holding its string, no rendering.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;

        /// <summary>Null is kept as the empty string.</summary>
        public string text { get { return m_text; } set { m_text = value ?? string.Empty; } }
    }
}
