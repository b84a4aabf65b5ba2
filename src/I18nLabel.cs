/*
 * A Text whose stored string is a template. At play time, while I18n.Info exists, every read of
 * text builds the display string from that template with I18n.Info.Table and the parameters given
 * to SetBuildParam. The preferred-size and mesh overrides repeat Text's own layout and mesh steps
 * on that built string, so layout and glyphs match what is shown. Refresh and SetBuildParam mark
 * vertices and layout dirty so that the string is built again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class I18nLabel : Text
{
    /// <summary>
    /// Holds one glyph quad at a time while vertices are copied.
    /// </summary>
    readonly UIVertex[] m_TempVerts = new UIVertex[4];
    Dictionary<string, string> param = new Dictionary<string, string>();

    public override string text
    {
        get
        {
            if (Application.isPlaying && I18n.Info)
            {
                // A new I18nString is built on each read, including every layout and mesh pass.
                return new I18nString(base.text, I18n.Info.Table, false).Build(param);
            }
            else
            {
                return base.text;
            }
        }
        set
        {
            base.text = value;
        }
    }

    public void Refresh()
    {
        SetVerticesDirty();
        SetLayoutDirty();
    }

    public void SetBuildParam(Dictionary<string, string> param)
    {
        // Keeps the caller's dictionary by reference, so later changes to it show at the next
        // rebuild.
        this.param = param;
        SetVerticesDirty();
        SetLayoutDirty();
    }

    public override float preferredWidth
    {
        get
        {
            if (Application.isPlaying)
            {
                var settings = GetGenerationSettings(Vector2.zero);
                return cachedTextGeneratorForLayout.GetPreferredWidth(text, settings) / pixelsPerUnit;
            }
            else
            {
                return base.preferredWidth;
            }
        }
    }

    public override float preferredHeight
    {
        get
        {
            if (Application.isPlaying)
            {
                // Height is measured at the current rect width, so line wrapping is counted.
                var settings = GetGenerationSettings(new Vector2(rectTransform.rect.size.x, 0.0f));
                return cachedTextGeneratorForLayout.GetPreferredHeight(text, settings) / pixelsPerUnit;
            }
            else
            {
                return base.preferredHeight;
            }
        }
    }

    protected override void OnPopulateMesh(VertexHelper toFill)
    {
        if (!I18n.Info)
        {
            base.OnPopulateMesh(toFill);
            return;
        }

        if (font == null)
            return;
        // Suppresses the font-texture-rebuilt callback while this mesh is being generated.
        m_DisableFontTextureRebuiltCallback = true;
        var extents = rectTransform.rect.size;

        var settings = GetGenerationSettings(extents);
        cachedTextGenerator.PopulateWithErrors(text, settings, gameObject);

        var verts = cachedTextGenerator.verts;
        float unitsPerPixel = 1 / pixelsPerUnit;
        int vertCount = verts.Count;

        // We have no verts to process just return (case 1037923)
        if (vertCount <= 0)
        {
            toFill.Clear();
            return;
        }

        // This offset snaps the first vertex to the pixel grid; when it is non-zero, it is added
        // to every vertex.
        var roundingOffset = new Vector2(verts[0].position.x, verts[0].position.y) * unitsPerPixel;
        roundingOffset = PixelAdjustPoint(roundingOffset) - roundingOffset;
        toFill.Clear();
        if (roundingOffset != Vector2.zero)
        {
            for (int i = 0; i < vertCount; ++i)
            {
                // Vertices come four per quad: i & 3 picks the slot, so for example i = 7 fills
                // slot 3 and adds the quad built from vertices 4 to 7.
                int tempVertsIndex = i & 3;
                m_TempVerts[tempVertsIndex] = verts[i];
                m_TempVerts[tempVertsIndex].position *= unitsPerPixel;
                m_TempVerts[tempVertsIndex].position.x += roundingOffset.x;
                m_TempVerts[tempVertsIndex].position.y += roundingOffset.y;
                if (tempVertsIndex == 3)
                    toFill.AddUIVertexQuad(m_TempVerts);
            }
        }
        else
        {
            for (int i = 0; i < vertCount; ++i)
            {
                int tempVertsIndex = i & 3;
                m_TempVerts[tempVertsIndex] = verts[i];
                m_TempVerts[tempVertsIndex].position *= unitsPerPixel;
                if (tempVertsIndex == 3)
                    toFill.AddUIVertexQuad(m_TempVerts);
            }
        }
        m_DisableFontTextureRebuiltCallback = false;
    }
}
