/*
 * Turns paper names or measured dimensions into PageMediaSize values, keeping a table of portrait
 * sizes in millimetres and converting them with ScrollPrintViewPrinting.ToEm.
 */
using System.Collections.Generic;
using System.Printing;
using System.Windows;

namespace MgView
{
  /// <summary>
  /// 用紙サイズ辞書: PageMediaSize in 1/96 inch, portrait.
  /// </summary>
  static class MediaSizeDictionary
  {
    // 用紙サイズ(mm, 縦)
    private static readonly Dictionary<PageMediaSizeName, Size> m_sizes = new Dictionary<PageMediaSizeName, Size>
    {
      { PageMediaSizeName.ISOA3, new Size(297, 420) },
      { PageMediaSizeName.ISOA4, new Size(210, 297) },
      { PageMediaSizeName.ISOA5, new Size(148, 210) },
      { PageMediaSizeName.ISOB4, new Size(250, 353) },
      { PageMediaSizeName.ISOB5Envelope, new Size(176, 250) },
      { PageMediaSizeName.JISB4, new Size(257, 364) },
      { PageMediaSizeName.JISB5, new Size(182, 257) },
      { PageMediaSizeName.NorthAmericaLetter, new Size(215.9, 279.4) },
      { PageMediaSizeName.NorthAmericaLegal, new Size(215.9, 355.6) },
    };

    /// <summary>
    /// A name not held here gets A4's dimensions.
    /// </summary>
    public static PageMediaSize GetPageMediaSize(PageMediaSizeName name)
    {
      Size mm;
      // Falling back to A4 keeps the requested name but gives it A4's width and height.
      if (!m_sizes.TryGetValue(name, out mm)) mm = m_sizes[PageMediaSizeName.ISOA4];
      return new PageMediaSize(name, ScrollPrintViewPrinting.ToEm(mm.Width), ScrollPrintViewPrinting.ToEm(mm.Height));
    }

    /// <summary>
    /// The held size of these dimensions in either orientation, else an Unknown size of them.
    /// </summary>
    public static PageMediaSize GetPageMediaSize(double width, double height)
    {
      // The tolerance is in the units ToEm returns, so small rounding in a reported size still
      // matches.
      const double tolerance = 2.0;
      foreach (KeyValuePair<PageMediaSizeName, Size> item in m_sizes)
      {
        double w = ScrollPrintViewPrinting.ToEm(item.Value.Width);
        double h = ScrollPrintViewPrinting.ToEm(item.Value.Height);
        // The second test accepts landscape input: a width and height equal to A4's converted 297
        // and 210 match ISOA4 with its sides swapped.
        if ((System.Math.Abs(w - width) < tolerance && System.Math.Abs(h - height) < tolerance) ||
            (System.Math.Abs(h - width) < tolerance && System.Math.Abs(w - height) < tolerance))
        {
          // The result is rebuilt from the table, so it is portrait even when the input was
          // landscape.
          return GetPageMediaSize(item.Key);
        }
      }
      return new PageMediaSize(PageMediaSizeName.Unknown, width, height);
    }
  }
}
