/*
 * Parses brush text made of a type letter, a colon and colon-separated parameters into a WPF
 * brush. The constructor picks the type from the prefix and turns text without one into a solid
 * colour. GetBrush splits the text and builds a new brush on every read, throwing when the
 * parameters don't fit the type.
 */
using System;
using System.Windows.Media;
using System.Windows;
using MgCommon;

namespace MgView
{
    public class TableBrush
    {
        public enum EBrushType { Null, SolidColor, LinearGradient, RadialGradient, Drawing, Visual, Image };
        public EBrushType Btype;
        public string BrushText;
        public TableBrush(string strBrushText)
        {
            BrushText = strBrushText;
            Btype = EBrushType.Null;
            // A prefix counts only when the text is longer than two characters and its second
            // character is a colon, as in "S:Red".
            if (BrushText.Length > 2 && BrushText[1] == ':')
            {
                switch (BrushText[0])
                {
                    case 'S':
                        Btype = EBrushType.SolidColor;
                        break;
                    case 'L':
                        Btype = EBrushType.LinearGradient;
                        break;
                    case 'R':
                        Btype = EBrushType.RadialGradient;
                        break;
                    default:
                        break;
                }
            }
            // Unrecognised text gets an "S:" prefix: "Red" becomes "S:Red", while "X:Red" becomes
            // "S:X:Red", which splits into three items and fails the solid-colour check.
            if (Btype == EBrushType.Null)
            {
                BrushText = "S:" + strBrushText;
                Btype = EBrushType.SolidColor;
            }
        }

        public Brush GetBrush
        {
            get
            {
                // Colour text containing ':' would be split apart too, so parameters cannot
                // contain colons.
                string[] strItems = BrushText.Split(':');
                if (strItems.Length > 1)
                {
                    switch (Btype)
                    {
                        case EBrushType.SolidColor:
                            // Exactly one colour after the prefix is accepted.
                            if (strItems.Length == 2 && CMisc.IsColor(strItems[1]))
                            {
                                return new SolidColorBrush(CMisc.ToColor(strItems[1]));
                            }
                            else
                            {
                                throw new Exception();
                            }
                        case EBrushType.LinearGradient:
                            double dValue = 0;
                            // Two colours with an optional angle in degrees, as "L:c1:c2:45";
                            // without the angle dValue stays 0.
                            if ((strItems.Length == 4 && CMisc.IsColor(strItems[1]) && CMisc.IsColor(strItems[2]) && double.TryParse(strItems[3], out dValue))
                                || (strItems.Length == 3 && CMisc.IsColor(strItems[1]) && CMisc.IsColor(strItems[2])))
                            {
                                return new LinearGradientBrush(CMisc.ToColor(strItems[1]), CMisc.ToColor(strItems[2]), dValue);
                            }
                            else
                            {
                                LinearGradientBrush rtn = new LinearGradientBrush();
                                // Otherwise reads colour and offset pairs from index 1, as
                                // "L:c1:0:c2:1", stopping at the first pair that fails; fewer than
                                // two stops throws.
                                for (int i = 0; strItems.Length > i + 2 && CMisc.IsColor(strItems[i + 1]) && double.TryParse(strItems[i + 2], out dValue); i += 2)
                                {
                                    rtn.GradientStops.Add(new GradientStop(CMisc.ToColor(strItems[i + 1]), dValue));
                                }
                                if (rtn.GradientStops.Count > 1)
                                {
                                    return rtn;
                                }
                                throw new Exception();
                            }
                        case EBrushType.RadialGradient:
                            // Two colours alone give a default radial brush; otherwise items 1 and
                            // 2 are the gradient origin and colour and offset pairs follow, as
                            // "R:0.3:0.3:c1:0:c2:1".
                            if (strItems.Length == 3 && CMisc.IsColor(strItems[1]) && CMisc.IsColor(strItems[2]))
                            {
                                return new RadialGradientBrush(CMisc.ToColor(strItems[1]), CMisc.ToColor(strItems[2]));
                            }
                            else
                            {
                                double dx, dy, dValue2;
                                int i = 0;
                                if (strItems.Length > i + 2 && double.TryParse(strItems[i + 1], out dx) && double.TryParse(strItems[i + 2], out dy))
                                {
                                    RadialGradientBrush rtn = new RadialGradientBrush();
                                    rtn.GradientOrigin = new Point(dx, dy);
                                    // i starts at 2, so the first pair read is items 3 and 4; at
                                    // least two stops are required.
                                    for (i += 2; strItems.Length > i + 2 && CMisc.IsColor(strItems[i + 1]) && double.TryParse(strItems[i + 2], out dValue2); i += 2)
                                    {
                                        rtn.GradientStops.Add(new GradientStop(CMisc.ToColor(strItems[i + 1]), dValue2));
                                    }
                                    if (rtn.GradientStops.Count > 1)
                                    {
                                        return rtn;
                                    }
                                }
                                throw new Exception();
                            }
                    }
                }
                return null;
            }
        }
    }
}
