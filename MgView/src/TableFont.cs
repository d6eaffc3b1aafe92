/*
 * Holds one named font's settings and turns them into WPF text for table cells. Settings come
 * either as a family name or as a FontFamily plus typeface index, along with a size, an OpenType
 * weight and a brush name resolved through TableBrush. GetFormattedText returns per-character
 * FormattedText from a cache keyed by those settings, while GetGlyphRun lays out a whole
 * TableCharArray on a cell grid. The glyph path needs a GlyphTypeface, which only the FamilyName
 * setter loads. A font set only through the FontFamily overloads has none, so GetGlyphRun returns
 * null and GetGlyphHeight returns 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Markup;
using System.Windows;

namespace MgView
{
    /// <summary>
    /// Holds one named font definition. Rendered characters are cached per family (or FontFamily and
    /// typeface index), size, brush and weight, and that cache is shared across every TableFont
    /// instance.
    /// </summary>
    public class TableFont
    {
        public string Name;
        public double Size;
        public string ForeBrush;
        public int Weight;

        /// <summary>
        /// Setting a name looks up its glyph typeface only while none is held; TryGetGlyphTypeface
        /// leaves the field null when the typeface has no glyph data.
        /// </summary>
        public string FamilyName { get { return m_strFamilyName;  } 
            set { m_strFamilyName = value; 
                if(m_glyphTypeface==null)
                {
                    Typeface tf = new System.Windows.Media.Typeface(FamilyName);
                    tf.TryGetGlyphTypeface(out m_glyphTypeface);
                }
            } 
        }
        public FontFamily Ffamily;
        /// <summary>
        /// Position of the typeface within Ffamily.GetTypefaces(); used only when Ffamily is set.
        /// </summary>
        public int Index;
        private string m_strFamilyName = "";
        /// <summary>
        /// Cache key, built on the first GetFormattedText call from the settings at that moment.
        /// </summary>
        private string m_strKey = "";
        /// <summary>
        /// Keyed by m_strKey; each inner map holds one FormattedText per character.
        /// </summary>
        private static SortedDictionary<string, SortedDictionary<char, FormattedText>> m_textCaches;
        /// <summary>
        /// This instance's entry in m_textCaches, attached on first use.
        /// </summary>
        private SortedDictionary<char, FormattedText> m_textCache;
        private GlyphTypeface m_glyphTypeface;

        public TableFont()
        {
            // The shared cache is created by the first instance constructed.
            if (m_textCaches == null)
            {
                m_textCaches = new SortedDictionary<string, SortedDictionary<char, FormattedText>>();
            }
        }


        /// <summary>
        /// A new TableBrush is built from the brush name on every call.
        /// </summary>
        public Brush GetForeBrush()
        {
            TableBrush tbr = new TableBrush(ForeBrush);
            return tbr.GetBrush;
        }

 

        /// <summary>
        /// Builds one GlyphRun from all drawable characters of the array. The rect is split into
        /// ColCount by RowCount cells, and each character is placed at its cell corner through its
        /// glyph offset, divided by the scale sx, sy. For example, rect.Left 5, width 100 and
        /// ColCount 10 give cells 10 wide, so column 3 at sx 1 is offset by 35.
        /// </summary>
        public GlyphRun GetGlyphRun(TableCharArray tca, Rect rect , double sx , double sy)
        {
            if (m_glyphTypeface != null)
            {
                List<ushort> indexlist = new List<ushort>();
                List<double> widthlist = new List<double>();
                List<Point> offsetlist = new List<Point>();
                double midheight =0;
                double dw = rect.Width / tca.ColCount;
                double dh = rect.Height / tca.RowCount;
                foreach(TableChar tc in tca)
                { 
                    // Line and repeat marker characters are not turned into glyphs.
                    switch(tc.Char)
                    {
                        case TableChar.HorizLineOn:
                        case TableChar.VerticalLine:
                        case TableChar.HorizLineOff:
                        case TableChar.DotRepeate16:
                            continue;
                    }
                    bool bView;
                    // Only characters whose scale equals the requested one are drawn, and the
                    // comparison is exact. An IsK2 character counts at half its ScaleX, so ScaleX
                    // 2 matches sx 1.
                    if(tc.IsK2)
                    {
                        bView = (0.5 * tc.ScaleX==sx && tc.ScaleY==sy);
                    }
                    else
                    {
                        bView = (tc.ScaleX==sx && tc.ScaleY==sy);
                    }
                    if(bView)
                    {

                        // A character that the typeface does not map gets glyph 0, its missing-glyph
                        // shape.
                        ushort glyphIndex;
                        m_glyphTypeface.CharacterToGlyphMap.TryGetValue(tc.Char, out glyphIndex);
                        // The baseline origin uses the advance height of the first drawn glyph
                        // times Size.
                        if(midheight==0)
                        {
                            midheight = m_glyphTypeface.AdvanceHeights[glyphIndex]*Size;
                        }
                        indexlist.Add(glyphIndex);
                        // Advance widths are zero because every glyph is placed by its own offset;
                        // the row part of the offset is negated.
                        widthlist.Add(0);
                        offsetlist.Add(new Point(
                            (rect.Left+dw * tc.Column)/sx,
                            -((rect.Top+dh * tc.Row)/sy)));
                    }
                }
                // No character at this scale: there is nothing to draw.
                if (indexlist.Count == 0)
                {
                    return null;
                }
                GlyphRun gr = new GlyphRun(m_glyphTypeface, 0, false, Size, indexlist, new Point(0,midheight), 
                    widthlist, offsetlist, null, null, null, null, null);

                return gr;
            }
            return null;
        }

        /// <summary>
        /// Unlike GetGlyphRun, this does not default an unmapped character; the map indexer throws
        /// instead. Returns 0 when no glyph typeface is loaded.
        /// </summary>
        public double GetGlyphHeight(char ch=' ')
        {
            if (m_glyphTypeface != null)
            {
                ushort glyphIndex = m_glyphTypeface.CharacterToGlyphMap[ch];
                double advHeight = m_glyphTypeface.AdvanceHeights[glyphIndex] * Size;
                return advHeight;
            }
            return 0;
        }


        /// <summary>
        /// Returns the cached FormattedText for one character, building it on the first request.
        /// For example, family "F", no FontFamily, index 0, size 12, brush "Red" and weight 400
        /// give the key "F::0:12:Red:400". Each new key and each new character is also written to
        /// the console.
        /// </summary>
        public FormattedText GetFormattedText(char ch)
        {
            if (m_strKey.Length == 0)
            {
                m_strKey = FamilyName + ":" + Ffamily + ":" + Index.ToString() + ":" + Size.ToString() + ":" + ForeBrush + ":" + Weight.ToString();
                System.Console.WriteLine("AddItem Key[{0}]", m_strKey);
            }
            if (m_textCache == null)
            {
                if (!m_textCaches.ContainsKey(m_strKey))
                    m_textCaches.Add(m_strKey, new SortedDictionary<char, FormattedText>());
                m_textCache = m_textCaches[m_strKey];
            }
            if (!m_textCache.ContainsKey(ch))
            {
                m_textCache.Add(ch, GetFormattedText(ch.ToString()));
                System.Console.WriteLine("AddItem[{0}][{1}]", m_textCache.Count, ch);
            }
            return m_textCache[ch];
        }

        /// <summary>
        /// Name-based fonts default to weight 400.
        /// </summary>
        public void SetFont(string strName, string strFamilyName, double nSize, string strBrush)
        {
            SetFont(strName, strFamilyName, 400, nSize, strBrush);
        }
        
        public void SetFont(string strName, string strFamilyName, int nWeight , double nSize, string strBrush)
        {
            Name = strName;
            // Clearing Ffamily makes GetFormattedText use the family name.
            Ffamily = null;
            FamilyName = strFamilyName;
            Weight = nWeight;
            Size = nSize;
            ForeBrush = strBrush;
        }
        /// <summary>
        /// FontFamily-based fonts default to weight 400 and leave FamilyName and the glyph typeface
        /// unchanged.
        /// </summary>
        public void SetFont(string strName, FontFamily ff, int nIndex, double nSize, string strBrush)
        {
            SetFont(strName, ff, nIndex, 400, nSize, strBrush);
        }

        public void SetFont(string strName, FontFamily ff, int nIndex , int nWeight, double nSize, string strBrush)
        {
            Name = strName;
            Ffamily = ff;
            Index = nIndex;
            Weight = nWeight;
            Size = nSize;
            ForeBrush = strBrush;
        }

        /// <summary>
        /// Builds uncached text with the named family when Ffamily is null, or else with the
        /// Index-th typeface of Ffamily. If no typeface has that position, a fixed fallback family
        /// is used. The weight is then applied to the whole text.
        /// </summary>
        public FormattedText GetFormattedText(string strText) 
        {
            FormattedText ft=null;
            TableBrush tbr = new TableBrush(ForeBrush);
            if (Ffamily == null)
            {
                ft = new FormattedText(strText, 
                System.Globalization.CultureInfo.CurrentUICulture,
                System.Windows.FlowDirection.LeftToRight,
                new System.Windows.Media.Typeface(FamilyName),
                Size,
                tbr.GetBrush
                );
            }
            else
            {
                int n = 0;
                foreach (Typeface typeface in Ffamily.GetTypefaces())
                {
                    if (n++ == Index)
                    {
                        ft = new FormattedText(strText,
                        System.Globalization.CultureInfo.CurrentUICulture,
                        System.Windows.FlowDirection.LeftToRight,
                            typeface,
                        Size,
                        tbr.GetBrush
                        );
                        break;
                    }

                }
            }
            if (ft == null)
            {
                ft = new FormattedText(strText,
                System.Globalization.CultureInfo.CurrentUICulture,
                System.Windows.FlowDirection.LeftToRight,
                    new System.Windows.Media.Typeface("Meiryo"),
                Size,
                tbr.GetBrush
                );

            }

            ft.SetFontWeight(FontWeight.FromOpenTypeWeight(Weight));
            return ft;
        }
    }
}
