using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace MgCommon
{
    /// <summary>
    /// Helpers shared by the controls, the viewer and the program.
    /// </summary>
    public static class CMisc
    {
        /// <summary>
        /// The nearest UserControl above o in the visual tree (never o itself), or null.
        /// </summary>
        public static DependencyObject FindParentUserControl(DependencyObject o)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(o);
            while (parent != null && !(parent is UserControl))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent;
        }

        /// <summary>
        /// The enabled, visible controls below parent, in visual-tree order, that take focus
        /// themselves or hold controls that do. The walk does not go inside a control it returns.
        /// </summary>
        public static Control[] GetFocusableChildren(DependencyObject parent)
        {
            List<Control> list = new List<Control>();
            AddFocusableChildren(parent, list);
            return list.ToArray();
        }

        static void AddFocusableChildren(DependencyObject parent, List<Control> list)
        {
            int nCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < nCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                Control c = child as Control;
                if (c != null && c.IsEnabled && c.IsVisible && (c.Focusable || GetFocusableChildren(c).Length > 0))
                {
                    list.Add(c);
                }
                else
                {
                    AddFocusableChildren(child, list);
                }
            }
        }

        public static void MoveFocus(Control c)
        {
            c.Focus();
        }

        /// <summary>
        /// Runs the dispatcher's pending work, so that changes made so far show on the screen.
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(f => { ((DispatcherFrame)f).Continue = false; return null; }), frame);
            Dispatcher.PushFrame(frame);
        }

        public static bool IsString(object o)
        {
            return o is string;
        }

        public static string StrValue(object o)
        {
            return Convert.ToString(o, CultureInfo.InvariantCulture);
        }

        public static bool IsNumeric(object o)
        {
            if (o == null) return false;
            TypeCode code = Type.GetTypeCode(o.GetType());
            return code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }

        public static double NumValue(object o)
        {
            return Convert.ToDouble(o, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// True when WPF's ColorConverter reads the text, e.g. "Black" or "#FF000000".
        /// </summary>
        public static bool IsColor(string strColor)
        {
            try
            {
                return ColorConverter.ConvertFromString(strColor) is Color;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static Color ToColor(string strColor)
        {
            return (Color)ColorConverter.ConvertFromString(strColor);
        }
    }
}
