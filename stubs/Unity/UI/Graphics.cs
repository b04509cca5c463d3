// Stand-in for the Unity engine (UnityEngine.UI graphics: Graphic, Image, RawImage, Text, mesh effects, VertexHelper): plain data, no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultMaterial;

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        [NonSerialized] CanvasRenderer m_CanvasRenderer;
        [NonSerialized] Coroutine m_Fade;

        /// <summary>The material a graphic without its own uses; one shared instance, as in the engine.</summary>
        public static Material defaultGraphicMaterial
        {
            get { return s_DefaultMaterial != null ? s_DefaultMaterial : (s_DefaultMaterial = new Material { name = "Default UI Material" }); }
        }

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }

        /// <summary>Never null: without an own material the shared default is returned.</summary>
        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultGraphicMaterial; }
            set { m_Material = value; }
        }

        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null)
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return m_CanvasRenderer;
            }
        }

        public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }

        /// <summary>Sizes the RectTransform to the content's pixel size; a graphic without content keeps its size.</summary>
        public virtual void SetNativeSize() { }

        /// <summary>Fades the CanvasRenderer alpha to `alpha` over `duration` seconds, frame by frame; at once when inactive or with no duration.</summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            if (m_Fade != null) { StopCoroutine(m_Fade); m_Fade = null; }
            if (duration <= 0f || !isActiveAndEnabled) { canvasRenderer.SetAlpha(alpha); return; }
            m_Fade = StartCoroutine(Fade(canvasRenderer.GetAlpha(), alpha, duration, ignoreTimeScale));
        }

        IEnumerator Fade(float from, float to, float duration, bool ignoreTimeScale)
        {
            float t = 0f;
            while (t < duration)
            {
                yield return null;
                t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                canvasRenderer.SetAlpha(Mathf.Lerp(from, to, Mathf.Clamp01(t / duration)));
            }
            m_Fade = null;
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] bool m_PreserveAspect;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; } }

        /// <summary>One UI unit per sprite pixel (sprites at the usual 100 pixels per unit on a canvas of 100).</summary>
        public override void SetNativeSize()
        {
            if (m_Sprite == null) return;
            Rect r = m_Sprite.rect;
            RectTransform rt = rectTransform;
            if (rt != null) rt.sizeDelta = new Vector2(r.width, r.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;

        /// <summary>Null is kept as the empty string.</summary>
        public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
    }

    /// <summary>Base of effects that change a graphic's vertices; with no renderer here, nothing rebuilds meshes, so ModifyMesh runs only when called.</summary>
    public abstract class BaseMeshEffect : UIBehaviour
    {
        public virtual void ModifyMesh(VertexHelper vh) { }
    }

    public class Shadow : BaseMeshEffect { }
    public class Outline : Shadow { }

    /// <summary>Vertices and triangle indices of a graphic's mesh.</summary>
    public class VertexHelper
    {
        readonly List<UIVertex> m_Verts = new List<UIVertex>();
        readonly List<int> m_Indices = new List<int>();

        public int currentVertCount { get { return m_Verts.Count; } }
        public void AddVert(UIVertex v) { m_Verts.Add(v); }
        public void AddTriangle(int a, int b, int c) { m_Indices.Add(a); m_Indices.Add(b); m_Indices.Add(c); }
        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = m_Verts[i]; }
        public void SetUIVertex(UIVertex vertex, int i) { m_Verts[i] = vertex; }

        /// <summary>One vertex per triangle corner, in index order.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int i in m_Indices) stream.Add(m_Verts[i]);
        }
    }
}
