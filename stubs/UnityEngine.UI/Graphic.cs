// Stand-in for uGUI's graphics: Graphic, MaskableGraphic, Text, Image and VertexHelper. Nothing is
// drawn: they hold their values, and Text measures with the estimating TextGenerator.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
        // No canvas to rebuild: marking dirty has nothing to schedule.
        public virtual void SetVerticesDirty() { }
        public virtual void SetLayoutDirty() { }
        /// <summary>
        /// Returns the point unchanged in this stub, whereas Unity snaps it to the pixel grid when
        /// the canvas is pixel perfect.
        /// </summary>
        public Vector2 PixelAdjustPoint(Vector2 point) => point;
        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        protected bool m_DisableFontTextureRebuiltCallback;
        TextGenerator m_Gen, m_LayoutGen;

        public virtual string text
        {
            get => m_Text;
            set { m_Text = value ?? ""; SetVerticesDirty(); SetLayoutDirty(); }
        }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        /// <summary>
        /// Fixed at 1 in this stub, whereas Unity takes it from the canvas scale factor, so the
        /// preferred sizes below come out in unscaled units.
        /// </summary>
        public float pixelsPerUnit => 1f;
        public TextGenerator cachedTextGenerator => m_Gen ??= new TextGenerator();
        public TextGenerator cachedTextGeneratorForLayout => m_LayoutGen ??= new TextGenerator();

        public TextGenerationSettings GetGenerationSettings(Vector2 extents) =>
            new TextGenerationSettings { font = font, fontSize = fontSize, scaleFactor = 1f, generationExtents = extents };

        public virtual float preferredWidth =>
            cachedTextGeneratorForLayout.GetPreferredWidth(m_Text, GetGenerationSettings(Vector2.zero)) / pixelsPerUnit;
        public virtual float preferredHeight =>
            cachedTextGeneratorForLayout.GetPreferredHeight(m_Text, GetGenerationSettings(new Vector2(rectTransform?.rect.size.x ?? 0, 0))) / pixelsPerUnit;

        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            toFill.Clear();
            cachedTextGenerator.PopulateWithErrors(text, GetGenerationSettings(rectTransform?.rect.size ?? Vector2.zero), gameObject);
        }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public void SetNativeSize()
        {
            if (sprite && rectTransform) rectTransform.sizeDelta = sprite.rect.size;
        }
    }

    public class VertexHelper
    {
        readonly List<UIVertex> m_Verts = new List<UIVertex>();
        public int currentVertCount => m_Verts.Count;
        public void Clear() => m_Verts.Clear();
        public void AddUIVertexQuad(UIVertex[] verts) => m_Verts.AddRange(verts);
    }
}
