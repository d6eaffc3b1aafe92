/*
 * Declares a callback that reports a selected page number and returns bool.
 */
using System.Printing;
using System.Windows;

namespace MgView
{
    public delegate bool SelectedPageChangeEvent(object sender, int nPage);
}
