/*
 * A printer picker. It lists the installed and connected print queues whose names contain both
 * fixed substrings. It preselects the name saved in application settings, or the first entry if
 * that name is not found. Each later selection is written back to that setting, and PrinterName
 * reads or selects an entry by name. If no queue matches, the box is disabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Printing;

namespace ZalleRix
{
    /// <summary>
    /// Interaction logic for SelectPrinter.xaml
    /// </summary>
    public partial class SelectPrinter : UserControl
    {
        public Action<object> OnUpdateView;

        public SelectPrinter()
        {
            InitializeComponent();
            this.cboPrinter.Items.Clear();
            using (LocalPrintServer localPrintServer = new LocalPrintServer())
            {
                // Local covers installed queues and Connections covers network printer
                // connections.
                EnumeratedPrintQueueTypes[] enumerationFlags =
                    {EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections};

                // ローカルプリンターを列挙する
                PrintQueueCollection printQueuesOnLocalServer = localPrintServer.GetPrintQueues( enumerationFlags );

                // ローカルプリンタを列挙する
                foreach (PrintQueue printer in printQueuesOnLocalServer)
                {
                    string strPrinterName = printer.Name;
                    // Both substrings must appear, in any order, and the match is case-sensitive.
                    if (strPrinterName.IndexOf("NEC") >= 0 && strPrinterName.IndexOf("700") >= 0)
                    {
                        cboPrinter.Items.Add(strPrinterName);
                    }
                    // Only the name string is kept, so each queue is disposed right away.
                    printer.Dispose();
                }
                printQueuesOnLocalServer.Dispose();

                if (this.cboPrinter.Items.Count > 0)
                {
                    cboPrinter.IsEnabled = true;
                    string strPrinterName = ZalleRix.Properties.Settings.Default.PrinterDeviceName;
                    if (strPrinterName.Length > 0)
                    {
                        for (int i = 0; i < cboPrinter.Items.Count; i++)
                        {
                            if (strPrinterName == cboPrinter.Items[i].ToString())
                            {
                                // Setting the index fires cboPrinter_SelectionChanged, which
                                // writes the same name back to the setting.
                                cboPrinter.SelectedIndex = i;
                                break;
                            }
                        }
                    }

                    if (cboPrinter.SelectedIndex == -1)
                    {
                        // This also fires cboPrinter_SelectionChanged, so the first name replaces
                        // the saved one in the in-memory settings.
                        cboPrinter.SelectedIndex = 0;
                    }
                }
                else
                {
                    cboPrinter.IsEnabled = false;
                }
                
            }
        }

        public string PrinterName
        {
            get
            {
                // With nothing selected this returns an empty string rather than the combo box
                // text.
                if (cboPrinter.SelectedIndex >= 0)
                {
                    return cboPrinter.Text;
                }
                return "";
            }
            set
            {
                foreach (var n in cboPrinter.Items)
                {
                    // A name not in the list leaves the selection unchanged.
                    if ((string)n == value)
                    {
                        cboPrinter.Text = value;
                        return;
                    }
                }
            }
        }

        private void cboPrinter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This skips the -1 index, so clearing the selection keeps the last saved name.
            if (cboPrinter.SelectedIndex >= 0)
            {
                ZalleRix.Properties.Settings.Default.PrinterDeviceName = cboPrinter.SelectedItem.ToString();
            }
        }

        public void UpdateView(object sender)
        {
        }

    }
}
