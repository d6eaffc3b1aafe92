/*
 * A zoom control that keeps a slider in raw units and reports each change through one ScaleChanged
 * delegate in converted units, mapped linearly from the slider's Minimum–Maximum onto
 * MinConvScale–MaxConvScale. Buttons, "N%" menu items and a text box all set the slider and route
 * through CallScaleChanged. A flag there keeps slider updates made during the callback from being
 * reported again. Scale reads and writes converted values, ScaleOrgn raw slider values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace MgView
{
    /// <summary>
    /// ScaleSelector.xaml の相互作用ロジック
    /// </summary>
    public partial class ScaleSelector : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// A single callback, not an event; it gets the slider as sender and old and new values
        /// already passed through ConvScale. While it is null, CallScaleChanged does nothing.
        /// </summary>
        public Action<object, RoutedPropertyChangedEventArgs<double>> ScaleChanged;
        public double MinConvScale { get; set; }
        public double MaxConvScale { get; set; }
        /// <summary>
        /// True only while ScaleChanged runs, so nested CallScaleChanged calls caused by slider
        /// updates are dropped.
        /// </summary>
        private bool m_bCallScaleChanged = false;

        public ScaleSelector()
        {
            InitializeComponent();
            // RevConvScale divides by MaxConvScale - MinConvScale, so the two must differ.
            MinConvScale = 10;
            MaxConvScale = 500;
        }

        public double Scale
        {
            get
            {
                return ConvScale(sldScale.Value);
            }
            set
            {
                // A converted value below the slider's range falls back to raw 100, announced
                // before the slider moves.
                double dValue = RevConvScale(value);
                if (dValue < sldScale.Minimum)
                {
                    CallScaleChanged(sldScale.Value, 100);
                    sldScale.Value = 100;
                }
                else
                {
                    sldScale.Value = dValue;
                }
            }
        }
        public double ScaleOrgn
        {
            get
            {
                return sldScale.Value;
            }
            set
            {
                sldScale.Value = value;
            }
        }
        void Grid_Click(object sender, RoutedEventArgs e)
        {
            if (btnDecScale.Equals(e.Source))
            {
                // Steps down to the previous multiple of 10: 37 drops by 7 to 30, while 40 drops
                // by 10 to 30.
                sldScale.Value -= sldScale.Value % 10 == 0 ? 10 : sldScale.Value % 10;
                CallScaleChanged(ScaleOrgn, sldScale.Value);
            }
            else if (btnIncScale.Equals(e.Source))
            {
                // Steps up to the next multiple of 10: 37 becomes (int)(47 / 10) * 10 = 40, and 40
                // becomes 50.
                sldScale.Value = (int)((sldScale.Value + 10) / 10) * 10;
                CallScaleChanged(ScaleOrgn, sldScale.Value);
            }
            else if (btnOrgScale.Equals(e.Source))
            {
                sldScale.Value = 100;
                CallScaleChanged(ScaleOrgn, sldScale.Value);
            }
            else if (mnuScale.Equals(sender))
            {
                MenuItem mi = e.Source as MenuItem;
                if (mi != null)
                {
                    string sText = mi.Header.ToString();
                    int nValue;
                    // Only headers made of an integer followed by "%" are used; "150%" sets the
                    // raw slider value to 150, and other headers are ignored.
                    if (sText.EndsWith("%") && int.TryParse(sText.Substring(0, sText.Length - 1), out nValue))
                    {
                        sldScale.Value = nValue;
                        CallScaleChanged(ScaleOrgn, nValue);
                    }
                }
            }
        }

        double ConvScale(double n
            )
        {
            // With a slider range of 0–100 and the default 10–500, slider 50 gives 10 + 490 / 100
            // * 50 = 255.
            return MinConvScale + ((MaxConvScale - MinConvScale) / (sldScale.Maximum - sldScale.Minimum) * (n - sldScale.Minimum));
        }

        double RevConvScale(double n)
        {
            return sldScale.Minimum + ((sldScale.Maximum - sldScale.Minimum) / (MaxConvScale - MinConvScale) * (n - MinConvScale));
        }

        private void sldScale_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            CallScaleChanged(e.OldValue, e.NewValue, e.RoutedEvent);
        }

        private void CallScaleChanged(double nOldValue, double nNewValue, RoutedEvent re = null)
        {
            if (!m_bCallScaleChanged && ScaleChanged != null)
            {
                m_bCallScaleChanged = true;
                try
                {
                    // Values arrive in slider units and are converted here. Afterwards the slider
                    // is forced to nNewValue, applying values not yet set on it, as from the text
                    // box, while the flag stops that update being reported again.
                    ScaleChanged(sldScale, new RoutedPropertyChangedEventArgs<double>(ConvScale(nOldValue), ConvScale(nNewValue), re));
                    if (sldScale.Value != nNewValue)
                    {
                        sldScale.Value = nNewValue;
                    }
                }
                finally
                {
                    m_bCallScaleChanged = false;
                }
            }
        }

        private void txtScale_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            int nValue;
            if (int.TryParse(txtScale.Text, out nValue))
            {
                // Integers are clamped to the slider range, so 9999 becomes Maximum; text that is
                // not an integer leaves the scale unchanged, but the background is reset either
                // way.
                if (sldScale.Minimum > nValue)
                {
                    nValue = (int)sldScale.Minimum;
                }
                if (sldScale.Maximum < nValue)
                {
                    nValue = (int)sldScale.Maximum;
                }
                CallScaleChanged(ScaleOrgn, nValue);
            }
            txtScale.Background = Brushes.White;
        }

        private void btnOrgScale_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
            {
                // A right press copies the raw slider value into the text box with group
                // separators, e.g. 1234 as "1,234".
                txtScale.Text = ScaleOrgn.ToString("#,##0");
            }
        }

        private void txtScale_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtScale.Background = Brushes.LightYellow;
            txtScale.SelectAll();
        }
    }
}
