/*
 * Attached bool property that, once set true on a UIElement, makes Enter behave like Tab and
 * Shift+Enter move focus to the previous element. The same handlers also highlight the focused
 * control with info colours and select all of its text. A shared static field remembers which text
 * box was last selected, so that the first click on another one selects all its text instead of
 * placing the caret. For a ComboBox, the text handling acts on its part named
 * PART_EditableTextBox, found through UIChildFinder.FindChild. Setting the property back to false
 * removes all four handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalleRix
{
    //-------------------------------------------------------------------
    /// <summary>
    /// テキストボックスの Enter キー動作を制御する
    /// </summary>
    public static class TextBoxBehavior
    {
        /// <summary>
        /// The default is false, and WPF calls EnterCommandChanged only when the value really
        /// changes, so setting true twice does not attach the handlers twice.
        /// </summary>
        public static readonly DependencyProperty EnterCommand =
             DependencyProperty.RegisterAttached("EnterCommand",
             typeof(bool),
             typeof(TextBoxBehavior),
             new UIPropertyMetadata(false, EnterCommandChanged));

        public static bool GetEnterCommand(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnterCommand);
        }

        public static void SetEnterCommand(DependencyObject obj, bool value)
        {
            obj.SetValue(EnterCommand, value);
        }

        /// <summary>
        /// Enter キーで Tab キーの動作をさせるAttached Property の処理
        /// プロパティ値が true の場合は KeyDown イベントリスナに追加
        /// / プロパティ値が false の場合は KeyDown イベントリスナから削除
        /// </summary>
        public static void EnterCommandChanged(DependencyObject sender,
             DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not UIElements are ignored, so the property has no effect on them.
            UIElement c = sender as UIElement;
            if (c == null)
                return;

            if (GetEnterCommand(c))
            {
                c.KeyDown += textBox_KeyDown;
                c.GotFocus += textBox_GotFocus;
                c.LostFocus += textBox_LostFocus;
                c.PreviewMouseDown += textBox_MouseDown;
            }
            else
            {
                c.KeyDown -= textBox_KeyDown;
                c.GotFocus -= textBox_GotFocus;
                c.LostFocus -= textBox_LostFocus;
                c.PreviewMouseDown -= textBox_MouseDown;
            }
        }

        /// <summary>
        /// Enter キーで Tab キーの動作をするイベントハンドラ
        /// </summary>
        private static void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                UIElement c = sender as UIElement;

                if (Keyboard.Modifiers == 0) {
                    // Builds a Tab KeyDown with the same device, source and timestamp and feeds it
                    // through the input manager, so the normal Tab navigation runs. Marking the
                    // Enter key handled stops it being processed any further. Other modifier
                    // combinations with Enter fall through untouched.
                    KeyEventArgs k = new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, Key.Tab);
                    k.RoutedEvent = Keyboard.KeyDownEvent;

                    InputManager.Current.ProcessInput(k);
                    e.Handled = true;
                }
                else if (Keyboard.Modifiers == ModifierKeys.Shift) {
                    c.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    e.Handled = true;
                }

            }
        }

        /// <summary>
        /// Holds e.Source of the text box or combo box that last got focus or was clicked.
        /// LostFocus clears it, so the next click on any box counts as a first click.
        /// </summary>
        private static object beforeSelectTextBox = null;

        private static TextBox getTextBox(object obj)
        {
            TextBox t = null;

            if (obj is ComboBox)
            {
                t = (UIChildFinder.FindChild(obj as ComboBox, typeof(TextBox), "PART_EditableTextBox")) as TextBox;
            }
            else
            {
                t = obj as TextBox;
            }

            return t;
        }

        /// <summary>
        /// GotFocusイベントハンドラ
        /// </summary>
        public static void textBox_GotFocus(Object o, RoutedEventArgs e)
        {
            TextBox t = getTextBox(e.Source);
            if (t != null)
            {
                t.SelectAll();
                // Remembering the source lets the mouse-down handler tell whether this box is
                // already selected.
                beforeSelectTextBox = e.Source;
            }

            Control c = e.Source as Control;

            if (c != null)
            {
                c.Background = SystemColors.InfoBrush;
                c.Foreground = SystemColors.InfoTextBrush;
            }
        }

        /// <summary>
        /// LostFocusイベントハンドラ
        /// </summary>
        public static void textBox_LostFocus(Object o, RoutedEventArgs e)
        {
            TextBox t = getTextBox(e.Source);
            if (t != null)
            {
                beforeSelectTextBox = null;
            }

            Control c = e.Source as Control;

            if (c != null)
            {
                // Restores the normal window colours set aside by the GotFocus highlight.
                c.Background = SystemColors.WindowBrush;
                c.Foreground = SystemColors.WindowTextBrush;
            }
        }

        /// <summary>
        /// BoxCell内のTextBoxがクリックされた際のイベントハンドラ
        /// </summary>
        public static void textBox_MouseDown(object o, RoutedEventArgs e)
        {
            TextBox t = getTextBox(e.Source);
            if (t != null)
            {
                // Only the first click on a box not yet selected is taken over. Marking that
                // tunneling mouse-down handled keeps the default click from replacing the full
                // selection with a caret; later clicks on the same box behave normally.
                if (!e.Source.Equals(beforeSelectTextBox))
                {
                    t.SelectAll();
                    t.Focus();
                    beforeSelectTextBox = e.Source;
                    e.Handled = true;
                }
            }
        }
    }
}
