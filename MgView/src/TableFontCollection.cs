/*
 * Maps each font name to its TableFont, kept sorted by name.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace MgView
{
    public class TableFontCollection : SortedDictionary<string, TableFont>
    {
        public TableFontCollection()
        {
        }
    }
}
