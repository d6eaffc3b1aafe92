/*
 * A spin box for whole numbers. The Value dependency property is clamped between Mininum and
 * Maximum by CoerceValue, and txtInput shows it formatted with TextFormat. The plus, minus and
 * scroll bar handlers all write through the Value setter. Reading Value takes any parseable typed
 * text in preference to the stored number, so typed input counts only when something reads Value.
 * Pressing Enter passes focus movement to the FocusNavigation callback, and the focus handlers
 * swap the text box colours.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ZalleRix
{
    /// <summary>
    /// Interaction logic for NumericUpDown.xaml
    /// </summary>
    public partial class NumericUpDown : UserControl
    {
        /// <summary>
        /// txtInput_KeyDown calls this with this control and Next or Previous and ignores the bool
        /// it returns. While it is null, Enter does nothing here.
        /// </summary>
        public System.Func<object, System.Windows.Input.FocusNavigationDirection, bool> FocusNavigation;

        public NumericUpDown()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The default is 0 and the property binds two-way. Each write passes through CoerceValue
        /// first, and OnValuablePropertyChanged then reformats the text.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", // 依存関係プロパティの名前。
            typeof(int), // プロパティの型。
            typeof(NumericUpDown), // プロパティを登録する所有者の型。
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(OnValuablePropertyChanged),
                new CoerceValueCallback(CoerceValue)));

        /// <summary>
        /// The bounds are doubles but Value is an int, so CoerceValue truncates them; a Maximum of
        /// 9.7 caps Value at 9. The bounds' change callbacks are empty, so a new bound takes effect
        /// only on the next write of Value.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", // 依存関係プロパティの名前。
            typeof(double), // プロパティの型。
            typeof(NumericUpDown), // プロパティを登録する所有者の型。
            new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(OnMaximumPropertyChanged),
                new CoerceValueCallback(CoerceMaximum)));

        public static readonly DependencyProperty MininumProperty = DependencyProperty.Register(
            "Mininum", // 依存関係プロパティの名前。
            typeof(double), // プロパティの型。
            typeof(NumericUpDown), // プロパティを登録する所有者の型。
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(OnMininumPropertyChanged),
                new CoerceValueCallback(CoerceMininum)));

        /// <summary>
        /// With the default empty format, int.ToString gives the plain general form, for example
        /// "42".
        /// </summary>
        public static readonly DependencyProperty TextFormatProperty = DependencyProperty.Register(
            "TextFormat", // 依存関係プロパティの名前。
            typeof(string), // プロパティの型。
            typeof(NumericUpDown), // プロパティを登録する所有者の型。
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(OnTextFormatPropertyChanged),
                new CoerceValueCallback(CoerceTextFormat)));

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double Mininum
        {
            get { return (double)GetValue(MininumProperty); }
            set { SetValue(MininumProperty, value); }
        }

        public int Value
        {
            get
            {
                // A parseable text wins over the stored value and is clamped. With Maximum 100,
                // the text "250" gives 100; text such as "abc" keeps the stored value. The result
                // is not written back to the property.
                int value = (int)GetValue(ValueProperty);
                int result;
                if(int.TryParse(this.txtInput.Text, out result))
                {
                    if (result > this.Maximum) { value = (int)this.Maximum; }
                    else if (result < this.Mininum) { value = (int)this.Mininum; }
                    else { value = result; }
                }
                // Every read rewrites the box, so a read such as the check in ValuePlus also
                // normalises the displayed text.
                this.txtInput.Text = value.ToString(this.TextFormat);
                return value;
            }
            set
            {
                SetValue(ValueProperty, value);
                // SetValue raises no change callback when the coerced value equals the current
                // one, so the text is refreshed here as well, from the clamped value.
                this.txtInput.Text = ((int)GetValue(ValueProperty)).ToString(this.TextFormat);
            }
        }

        public string TextFormat
        {
            get { return (string)GetValue(TextFormatProperty); }
            set { SetValue(TextFormatProperty, value); }
        }

        public int TextFontSize
        {
            // FontSize is a double, so reading truncates it; 12.5 reads as 12.
            get { return (int)(double)GetValue(Control.FontSizeProperty); }
            set { SetValue(Control.FontSizeProperty, (double)value); }
        }

        private void ValuePlus(object sender, RoutedEventArgs e)
        {
            // Value++ reads the getter again and then calls the setter. With Maximum 10 and the
            // text "9", it stores 10; at 10 nothing happens.
            if (this.Value < this.Maximum)
            {
                this.Value++;
            }
        }

        private void ValueMinus(object sender, RoutedEventArgs e)
        {
            if(this.Value > this.Mininum)
            {
                this.Value--;
            }
        }

        private void ValueChange(object sender, RoutedEventArgs e)
        {
            // The scroll bar's double is truncated toward zero, so 3.9 becomes 3 before coercion.
            this.Value = (int)((System.Windows.Controls.Primitives.ScrollBar)sender).Value;
        }

        public void SetText(string text)
        {
            // The text is written without touching the property. It becomes Value only when Value
            // is next read.
            this.txtInput.Text = text;
        }

        private static void OnValuablePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as NumericUpDown;
            // This is reached only for changed values, after coercion, so the text always shows
            // the clamped number.
            control.SetText(((int)e.NewValue).ToString(control.TextFormat));
        }

        private static void OnMaximumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnMininumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnTextFormatPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var control = d as NumericUpDown;
            int value = (int)baseValue;

            // Maximum is applied before Mininum, so if Mininum is above Maximum, Mininum wins.
            // With Maximum 5 and Mininum 8, the input 10 becomes 5 and then 8.
            if (value >= control.Maximum) { value = (int)control.Maximum; }
            if (value <= control.Mininum) { value = (int)control.Mininum; }

            return value;
        }

        private static object CoerceMaximum(DependencyObject d, object baseValue)
        {
            // No order between Maximum and Mininum is enforced.
            double value = (double)baseValue;

            return value;
        }

        private static object CoerceMininum(DependencyObject d, object baseValue)
        {
            double value = (double)baseValue;

            return value;
        }

        private static object CoerceTextFormat(DependencyObject d, object baseValue)
        {
            string value = (string)baseValue;

            return value;
        }

        private void txtInput_KeyDown(object sender, KeyEventArgs e)
        {
            // Only a plain Enter or Shift+Enter moves focus. Other modifier combinations, and all
            // other keys, pass through unhandled.
            if(e.Key == Key.Return && this.FocusNavigation != null)
            {
                if(Keyboard.Modifiers == ModifierKeys.None)
                {
                    this.FocusNavigation(this, FocusNavigationDirection.Next);
                    return;
                }
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    this.FocusNavigation(this, FocusNavigationDirection.Previous);
                    return;
                }
            }
        }

        private void txtInput_GotFocus(object sender, RoutedEventArgs e)
        {
            // e.Source is checked so that only a text box is selected and recoloured. The colours
            // are restored in txtInput_LostFocus.
            var tb = e.Source as TextBox;
            if (tb != null)
            {
                tb.SelectAll();
                tb.Background = SystemColors.InfoBrush;
                tb.Foreground = SystemColors.InfoTextBrush;
            }
        }

        private void txtInput_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = e.Source as TextBox;
            if (tb != null)
            {
                tb.Background = SystemColors.WindowBrush;
                tb.Foreground = SystemColors.WindowTextBrush;
            }
        }

        private void txtInput_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var tb = e.Source as TextBox;
            if (tb != null)
            {
                tb.SelectAll();
                tb.Focus();
                // Marking the click as handled keeps ordinary handlers further along the route
                // from changing the selection made above.
                e.Handled = true;
            }
        }
    }
}
