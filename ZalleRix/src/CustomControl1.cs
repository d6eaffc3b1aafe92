/*
 * Declares a control with no members of its own whose default look comes from a theme style keyed
 * by its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalleRix
{
    public class CustomControl1 : Control
    {
        static CustomControl1()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                                       typeof(CustomControl1),
                                       new FrameworkPropertyMetadata(typeof(CustomControl1)));
        }
    }
}
